/*
 * Downloads one MAVLink log from the vehicle into a local file, reassembling it from 90-byte
 * LOG_DATA chunks. DownloadToFile opens the file, asks for the whole log and then polls in a loop
 * on the caller's thread. Meanwhile MAV_OnPacketReceived, attached in the constructor, passes each
 * LOG_DATA to handleLogData, which writes the chunk at its offset, records its index in
 * chunk_table and sets isFinished on a short chunk. The loop then compares the file length and
 * chunk count with logsize, and either returns or asks again for the gaps. DownloadToFile detaches
 * the handler when it ends, so an instance serves one download.
 */
using Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace torsaFen
{
    public class LogDownloadController
    {
        /// <summary>
        /// Bytes per LOG_DATA chunk; an offset divided by it gives the chunk index, so offset 180
        /// is chunk 2.
        /// </summary>
        private const int MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN = 90;

        private MAVLinkInterface mavInterface = null;
        private FileStream logFile;
        private ushort logID;
        /// <summary>
        /// DownloadToFile sets this to 0 and nothing changes it, so each timeout retry asks again
        /// for the whole log from its start.
        /// </summary>
        private uint offset;

        /// <summary>
        /// Written by the packet handler and the abort callback while the DownloadToFile loop polls
        /// them, hence volatile.
        /// </summary>
        private volatile bool isFinished;
        private volatile bool isAborted;
        private volatile uint totalBytesDownloaded;

        /// <summary>
        /// Keys are chunk indexes as decimal strings with value 1; only the presence of a key
        /// counts.
        /// </summary>
        private Hashtable chunk_table;

        /// <summary>
        /// Time of the last request or last matching packet; the loop retries after 5 s with
        /// neither.
        /// </summary>
        private DateTime timeOutCounter = DateTime.MinValue;

        /// <summary>
        /// Reset to 5 by every matching packet, so it limits consecutive timeouts rather than the
        /// total.
        /// </summary>
        private int retryCount = 5;

        public LogDownloadController(MAVLinkInterface mavInterface) {
            this.mavInterface = mavInterface;

            this.mavInterface.MAV.OnPacketReceived += new EventHandler<MAVLink.MAVLinkMessage>(MAV_OnPacketReceived);
        }

        public void DownloadToFile(IProgressReporterDialog progress_sender, ushort logID, string fullPath, uint logsize = 0) {
            chunk_table = new Hashtable();
            // FileMode.Create truncates any existing file at this path.
            logFile = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
            this.logID = logID;
            offset = 0;
            isFinished = false;
            timeOutCounter = DateTime.Now;

            retryCount = 5;

            // A count of uint.MaxValue asks for everything from the offset onward.
            RequestLogData(this.logID, offset, uint.MaxValue);

            // The abort stops taking packets and flags: the loop below sees it and closes the file
            // itself, so it never reads a stream closed under it.
            progress_sender.Aborted += (s, e) => {
                    mavInterface.MAV.OnPacketReceived -= MAV_OnPacketReceived;
                    isAborted = true;
                    isFinished = true;
                 };

            uint bytesLastSecond = 0;
            uint bytesAtLastCheck = 0;
            DateTime lasttimecheck = DateTime.Now;
            try {
                while (!isFinished) {

                    // Once a second, bytesLastSecond becomes the bytes received in the last second.
                    // Multiplying by 0.008 gives kbit/s; for example, 5000 B gives 40 kbps.
                    if (DateTime.Now > lasttimecheck.AddSeconds(1)) {
                        bytesLastSecond = totalBytesDownloaded - bytesAtLastCheck;
                        bytesAtLastCheck = totalBytesDownloaded;
                        lasttimecheck = DateTime.Now;
                    }

                    // After 5 s with no matching packet, the full request is resent; once retries
                    // run out, break leaves through finally, keeping whatever was written.
                    if (DateTime.Now > timeOutCounter.AddSeconds(5)) {
                        // Post-decrement lets counts 5 to 1 resend, five retries in all; the sixth
                        // timeout breaks.
                        if (retryCount-- > 0) {
                            RequestLogData(this.logID, offset, uint.MaxValue);
                            timeOutCounter = DateTime.Now;
                        } else {
                            break;
                        }
                    }

                    progress_sender.UpdateStatus(string.Format("Downloading: {0} kb / {1} kb ({2} kbps)",
                                Math.Round((float)totalBytesDownloaded/1024, 2),
                                Math.Round((float)logsize/1024),
                                Math.Round(bytesLastSecond*0.008, 2)
                    ));


                    if (isFinished && !isAborted) {
                        // For logsize 1000: 1000/90 = 11, plus 1 gives 12 expected chunks (indexes
                        // 0 to 11), and the file must be exactly 1000 bytes long.
                        if (logsize == logFile.Length &&
                            chunk_table.Count >= ((logsize / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN) + 1)) {
                            // stop; the finally below closes the file and detaches the handler
                            return;
                        } else {
                            // request missing data packets
                            var startindex = -1;
                            var missingpackets = 0;
                            // Counting stops once more than 100 gaps are found, so startindex is
                            // always the first gap.
                            for (int a = 0; a < ((logsize / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN) + 1); a++) {
                                if (!chunk_table.ContainsKey(a.ToString())) {
                                    missingpackets++;
                                    if (startindex < 0)
                                        startindex = a * MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN;
                                }
                                // something has broken - reset data
                                if (missingpackets > 100) {
                                    // With many gaps, streaming resumes from the first gap, and
                                    // isFinished is cleared below so the outer loop waits for a
                                    // new short chunk.
                                    RequestLogData(this.logID, (uint)startindex, uint.MaxValue);
                                    break;
                                }

                            }

                            if (missingpackets > 100) {
                                isFinished = false;
                            } else {
                                // With few gaps, each missing chunk is requested as 90 bytes and
                                // polled every 100 ms until the handler records it, the user aborts,
                                // or the vehicle has sent nothing for 5 s.
                                for (int packetno = 0; packetno < ((logsize / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN) + 1); packetno++) {
                                    while (!chunk_table.ContainsKey(packetno.ToString()) && !isAborted && DateTime.Now < timeOutCounter.AddSeconds(5)) {
                                        RequestLogData(this.logID, (uint)(packetno * MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN), MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN);
                                        System.Threading.Thread.Sleep(100);
                                    }
                                    progress_sender.UpdateStatus(string.Format("Fetching chunks: {0} / {1}", packetno, logsize / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN + 1));
                                }
                                // Returns after trying every index once; a chunk still missing
                                // when the 5 s window closes is left missing.
                                return;
                            }
                        }

                    }
                }
            } finally {
                // On every way out, an exception too: the file is closed and the handler detached.
                logFile.Close();
                mavInterface.MAV.OnPacketReceived -= MAV_OnPacketReceived;
            }
        }

        private void RequestLogData(ushort id, uint offset, uint count)
        {
            MAVLink.mavlink_log_request_data_t req = new MAVLink.mavlink_log_request_data_t();

            // The same sysid and compid pair is also passed to generatePacket below.
            req.target_component = this.mavInterface.MAV.compid;
            req.target_system = this.mavInterface.MAV.sysid;

            req.id = id;
            req.ofs = offset;
            req.count = count;

            mavInterface.generatePacket((uint)MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_DATA, req, this.mavInterface.MAV.sysid, this.mavInterface.MAV.compid);
        }

        void MAV_OnPacketReceived(object sender, MAVLink.MAVLinkMessage message)
        {
            // Only LOG_DATA is handled; every other message ID is ignored.
            switch ((MAVLink.MAVLINK_MSG_ID)message.msgid)
            {
                case MAVLink.MAVLINK_MSG_ID.LOG_DATA:
                    handleLogData(message);
                    break;
            }
        }

        private void handleLogData(MAVLink.MAVLinkMessage message) {
            var logpacket = message.ToStructure<MAVLink.mavlink_log_data_t>();
            // Packets for other log IDs neither reset the timeout nor touch the file.
            if (logpacket.id == logID) {
                timeOutCounter = DateTime.Now;
                retryCount = 5;
                // A duplicate chunk is not rewritten and not added to totalBytesDownloaded, so the
                // total and rate count unique data only.
                if (!chunk_table.ContainsKey((logpacket.ofs / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN).ToString())) {
                    chunk_table[(logpacket.ofs / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN).ToString()] = 1;
                    // A seek is needed only when chunks arrive out of order: after chunk 7 the
                    // position is 720, and a late chunk 3 seeks back to 270.
                    if (logFile.Position != logpacket.ofs)
                        logFile.Seek(logpacket.ofs, SeekOrigin.Begin);
                    logFile.Write(logpacket.data, 0, logpacket.count);
                    totalBytesDownloaded += logpacket.count;
                }

                // A chunk shorter than 90 bytes ends the log; a 1000-byte log ends with chunk 11
                // of 10 bytes. It sets isFinished even if earlier gaps remain, and the loop then
                // fills them.
                if (logpacket.count < MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN || logpacket.count == 0) {
                    // finished download
                    isFinished = true;
                }
            }
        }
    }
}
