/*
 * Serves the bytes of a .tlog file one packet at a time, releasing each packet only once the
 * stopwatch started in Open has run as long as the gap between that packet's stamp and the first
 * stamp. BytesToRead and Read both load the next due packet once the current one is used up, so
 * callers see 0 bytes until it is due. A packet's length comes from its start and length bytes,
 * and nextStamp set to ulong.MaxValue marks the end of the log.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace torsaFen.Communication
{
    /// <summary>
    /// Replays a telemetry log (.tlog: each packet preceded by its 8-byte big-endian time in microseconds)
    /// at the pace it was recorded. Nothing can be sent to a log.
    /// </summary>
    public class CommTlog : ICommsSerial
    {
        private FileStream file;
        private readonly Stopwatch clock = new Stopwatch();
        private ulong firstStamp;
        private ulong nextStamp;
        private byte[] packet = new byte[0];
        private int packetPos;

        public string PortName { get; set; } = "";
        public int BaudRate { get; set; }
        public bool DtrEnable { get; set; }
        public bool IsOpen => file != null;

        public int BytesToRead
        {
            get
            {
                if (packetPos >= packet.Length)
                    LoadDuePacket();
                return packet.Length - packetPos;
            }
        }

        public void Open()
        {
            file = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The first stamp is both the baseline and the next due time, so the first packet is
            // released at once.
            firstStamp = nextStamp = ReadStamp();
            clock.Restart();
        }

        public void Close()
        {
            var f = file;
            file = null;
            f?.Close();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (packetPos >= packet.Length)
                LoadDuePacket();
            // n is 0 whenever no packet is due yet or the log has ended.
            int n = Math.Min(count, packet.Length - packetPos);
            Buffer.BlockCopy(packet, packetPos, buffer, offset, n);
            packetPos += n;
            return n;
        }

        /// <summary>
        /// Writes are discarded.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count) { }

        private ulong ReadStamp()
        {
            byte[] b = new byte[8];
            // A short read means the log has ended, and ulong.MaxValue serves as the end marker
            // LoadDuePacket checks.
            if (file.Read(b, 0, 8) < 8)
                return ulong.MaxValue;
            ulong v = 0;
            // The first byte is the most significant; for example, bytes 00 00 00 00 00 00 01 00
            // give 256.
            foreach (byte x in b)
                v = (v << 8) | x;
            return v;
        }

        /// <summary> Loads the next packet once its recorded time has come. </summary>
        private void LoadDuePacket()
        {
            var f = file;
            if (f == null || nextStamp == ulong.MaxValue)
                return;
            // Elapsed ticks are 100 ns, so dividing by 10 gives microseconds; a packet stamped
            // 2,500,000 after the first is released once 2.5 s have passed.
            if ((ulong)clock.Elapsed.Ticks / 10 < nextStamp - firstStamp)
                return;
            int stx = f.ReadByte();
            int len = f.ReadByte();
            if (stx < 0 || len < 0)
            {
                nextStamp = ulong.MaxValue;
                return;
            }
            int total;
            // With this start byte, the frame is 12 bytes of framing plus the payload, plus the
            // signature block when the signed flag is set in the third byte; an unsigned frame
            // with len 9 is 21 bytes.
            if (stx == MAVLink.MAVLINK_STX)
            {
                int incompat = f.ReadByte();
                total = 12 + len + ((incompat & MAVLink.MAVLINK_IFLAG_SIGNED) != 0 ? MAVLink.MAVLINK_SIGNATURE_BLOCK_LEN : 0);
                packet = new byte[total];
                packet[2] = (byte)incompat;
                // The three bytes already consumed are written back at indexes 0 to 2, so only the
                // remainder is read.
                f.Read(packet, 3, total - 3);
            }
            else
            {
                // Any other start byte takes 8 bytes of framing plus the payload; with len 9 that
                // is 17 bytes, of which 2 were already read.
                total = 8 + len;
                packet = new byte[total];
                f.Read(packet, 2, total - 2);
            }
            packet[0] = (byte)stx;
            packet[1] = (byte)len;
            packetPos = 0;
            // The following packet's stamp is read at once, so the next due check is ready.
            nextStamp = ReadStamp();
        }

        public override string ToString() => "tlog " + Path.GetFileName(PortName);
    }
}
