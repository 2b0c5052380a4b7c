/*
 * Parses a scheme-prefixed connection string, builds a MAVLink interface over a serial port or a
 * UDP link, and then runs a background loop that sends heartbeats and drains incoming packets. The
 * constructor comes first; StartConnectionThread then runs connectionThreadHandler, which
 * alternates sendHeartbeat and readStream on the shared connectionInterface. StopConnectionThread
 * closes the stream, and the loop returns when it next finds the stream closed. The name stays
 * empty when the constructor returns early, and the quality fields are refreshed from the loop
 * thread.
 */
using torsaFen.Forms.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading;

namespace torsaFen
{
    public partial class MAVConnection
    {
        private CONNECTION_TYPE connectionType;
        // Until a link is made (or when the string names none this class opens) an unopened one.
        private MAVLinkInterface connectionInterface = new MAVLinkInterface() { BaseStream = new Communication.CommSerial() };
        private Thread connectionThread;

        /// <summary>
        /// The name stays empty until the constructor reaches its last line.
        /// </summary>
        public string ConnectionName {
            get { return this.connectionName; }
            set
            {
                if (!this.connectionName.Equals(value))
                    this.connectionName = value;
            }
        }

        private string connectionName = "";

        /// <summary>
        /// Starts at construction time, so if the loop starts within that same second, the first
        /// heartbeat waits until the clock's second changes.
        /// </summary>
        private DateTime heartbeatSend = DateTime.Now;
        /// <summary>
        /// Set at the start of each readStream pass and used as the origin of its 175 ms read
        /// window.
        /// </summary>
        private DateTime readStreamStart = DateTime.Now;

        /// <summary>
        /// RXQuality and TXQuality hold percentages and RSSI holds the raw value; all three are
        /// written by sendHeartbeat on the loop thread.
        /// </summary>
        public int RXQuality = 0;
        public int TXQuality = 0;
        public int RSSI = 0;

        public MAVConnection(ConnectionProgressReporterDialog reporter, string connectionString, int system_id, string connectionName)
        {
            // Any other prefix stays UNKNOWN. For example, "COM3:57600" has no "://", so IndexOf
            // gives -1 and Remove(0, 2) leaves "M3:57600". That splits into two fields, and the
            // switch then returns at default.
            this.connectionType = CONNECTION_TYPE.UNKNOWN;
            if (connectionString.StartsWith("udp://"))
                this.connectionType = CONNECTION_TYPE.UDP;
            else if (connectionString.StartsWith("tcp://"))
                this.connectionType = CONNECTION_TYPE.TCP;
            else if (connectionString.StartsWith("serial://"))
                this.connectionType = CONNECTION_TYPE.SERIAL;
            else if (connectionString.StartsWith("p2p://"))
                this.connectionType = CONNECTION_TYPE.P2P;
            else if (connectionString.StartsWith("tlog://")) {
                OpenTlog(reporter, connectionString.Substring(7), system_id, connectionName);
                return;
            }

            connectionString = connectionString.Remove(0, connectionString.IndexOf("://") + 3);
            string[] conndetails = connectionString.Split(':');
            // With fewer than two fields, the unopened default interface is kept and the name
            // stays empty.
            if (conndetails.Length < 2)
                return;

            switch (connectionType)
            {
                case CONNECTION_TYPE.SERIAL:
                    {
                        this.connectionInterface = new MAVLinkInterface();
                        this.connectionInterface.BaseStream = new Communication.CommSerial();
                        connectionInterface.sysidcurrent = system_id;
                        this.connectionInterface.BaseStream.PortName = conndetails[0];
                        int rateTemp = -1;
                        // A failed parse leaves rateTemp at 0.
                        int.TryParse(conndetails[1], out rateTemp);

                        // 57600 is always tried first, then the given rate. A non-numeric rate
                        // parses to 0 and is skipped.
                        int[] baudrates = { 57600 };
                        if (rateTemp > 0)
                            baudrates = new int[] { 57600, rateTemp };

                        bool opened = false;
                        foreach (int baud in baudrates) {
                            if (baud < 0)
                                continue;
                            reporter?.UpdateStatusList(string.Format("Opening serial port {0}:{1}", conndetails[0], baud), ConnectionProgressReporterDialog.ProgressStatus.PENDING);
                            try {
                                connectionInterface.BaseStream.BaudRate = baud;
                                connectionInterface.MAV.cs.ResetInternals();
                                connectionInterface.Open(reporter, connectionName, false);
                                // Open counts as successful only when the stream reports open
                                // afterwards. Exceptions from Open are swallowed and the next rate
                                // is tried. A given rate of 57600 is tried twice.
                                if (connectionInterface.BaseStream.IsOpen) {
                                    opened = true;
                                    break;
                                }
                            }
                            catch { }
                        }
                        if (opened)
                            break;

                        // If no baud rate opened, the port is left closed at 57600. The name is
                        // still set.
                        this.connectionInterface.BaseStream.BaudRate = 57600;
                        connectionInterface.MAV.cs.ResetInternals();
                        break;
                    }
                case CONNECTION_TYPE.UDP:
                    {
                        string keyBase64 = string.Empty;
                        // The optional fourth field is base64; invalid text throws from
                        // FromBase64String.
                        if (conndetails.Length == 4) {
                            keyBase64 = conndetails[3];
                        }

                        Communication.CommUdp udpPort = new Communication.CommUdp(Convert.FromBase64String(keyBase64));
                        udpPort.DestIP = conndetails[0];
                        // Ports are passed through as the strings from the connection string.
                        udpPort.DestPort = conndetails[1];
                        if (conndetails.Length > 2)
                            udpPort.ListenPort = conndetails[2];

                        // The status is reported as OK before Open is called.
                        reporter?.UpdateStatusList(string.Format("Opening UDP connection {0}:{1}", conndetails[0], conndetails[1]), ConnectionProgressReporterDialog.ProgressStatus.OK);

                        this.connectionInterface = new MAVLinkInterface();
                        this.connectionInterface.BaseStream = udpPort;
                        connectionInterface.sysidcurrent = system_id;
                        if (!this.connectionInterface.BaseStream.IsOpen) {
                            connectionInterface.MAV.cs.ResetInternals();
                            this.connectionInterface.Open(reporter, connectionName, false);
                        }
                        break;
                    }
                // TCP, P2P and UNKNOWN end here, with no interface opened and the name left empty.
                default:
                    return;
            }

            // Reached only from the SERIAL and UDP cases, whether or not the port opened.
            this.connectionName = connectionName;
        }

        /// <summary>
        /// Each call builds a new thread. IsBackground means the thread does not keep the process
        /// alive.
        /// </summary>
        public void StartConnectionThread() {
            connectionThread = new Thread(connectionThreadHandler)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal,
                Name = "Mainloop Thread"
            };

            connectionThread.Start();
            // Raised on the caller's thread right after Start, not from inside the loop.
            if (this.ConnectionThreadStarted != null)
                ConnectionThreadStarted(this, new EventArgs());
        }

        /// <summary>
        /// Closing the stream makes the loop's IsOpen check return on its next pass.
        /// </summary>
        public void StopConnectionThread() {
            // Does not wait for the loop thread to exit. The loop notices the closed stream on its
            // next IsOpen check.
            connectionInterface.MAV.cs.ResetInternals();
            connectionInterface.MAV.cs.ResetState();
            connectionInterface.BaseStream.DtrEnable = false;
            connectionInterface.BaseStream.Close();
            connectionInterface.Close();
            if (ConnectionThreadStoped != null)
                ConnectionThreadStoped(this, new EventArgs());
        }

        /// <summary>
        /// Reflects only the base stream, not whether a vehicle is answering.
        /// </summary>
        public bool IsConnected => connectionInterface.BaseStream.IsOpen;

        public MAVLinkInterface GetInterface() => connectionInterface;

        /// <summary>
        /// Raised on the loop thread after StopConnectionThread has already run.
        /// </summary>
        public event EventHandler<Exception> ConnectionThreadFailed;
        public event EventHandler ConnectionThreadStoped;
        public event EventHandler ConnectionThreadStarted;
        /// <summary>
        /// Running is 0, so this equals Background only while the background thread runs with no
        /// other state flag.
        /// </summary>
        private bool connectionThreadRun => connectionThread.ThreadState == ThreadState.Background;

        private void connectionThreadHandler()
        {
            while (connectionThreadRun)
            {
                if (!connectionInterface.BaseStream.IsOpen) {
                    return; }

                // The heartbeat is checked before each read pass, so a pass that reads for 175 ms
                // delays the next check by at most that long.
                sendHeartbeat();

                readStream();
            }
        }

        /// <summary>
        /// Reads queued packets for at most 175 ms per pass, so sendHeartbeat still runs about once
        /// a second.
        /// </summary>
        private void readStream()
        {
            readStreamStart = DateTime.Now;

            if (IsConnected)
            {
                try
                {
                    // The loop stops when the port closes, the queue empties, or the thread state
                    // changes.
                    while (IsConnected && connectionInterface.BaseStream.BytesToRead > 0 && connectionThreadRun)
                    {
                        if (DateTime.Now > readStreamStart.AddMilliseconds(175)) {
                            break;
                        }

                        // Errors from a single packet are swallowed. Only IOException or
                        // UnauthorizedAccessException from the outer loop stop the connection.
                        try {
                            connectionInterface.ReadPacket();
                        } catch { }
                    }
                }
                catch (Exception e)
                {
                    // Other exception types are dropped, and the loop keeps running.
                    if (e is UnauthorizedAccessException || e is System.IO.IOException)
                    {
                        // Called from the loop thread itself. The stream is now closed, so the
                        // handler returns on its next pass.
                        StopConnectionThread();
                        if (ConnectionThreadFailed != null)
                            ConnectionThreadFailed(this, e);
                    }
                }
            }

            // Runs on every pass, even when nothing was read or the stream is closed.
            connectionInterface.MAV.cs.UpdateCurrentState(true, connectionInterface, connectionInterface.MAV);
        }

        private void sendHeartbeat()
        {
            // Compares only the Second field, so at most one heartbeat is sent per wall-clock
            // second.
            if (heartbeatSend.Second == DateTime.Now.Second)
                return;

            // Because only the Second field is compared, two sends can be close together. For
            // example, a send at 05.95 followed by a pass at 06.05 sends again after 0.1 s.
            this.connectionInterface.sendHeartBeat();

            heartbeatSend = DateTime.Now;

            // A Radio RSSI of 0 falls back to the LTE values.
            RSSI = this.connectionInterface.MAV.cs.Radio_RSSI == 0 ? this.connectionInterface.MAV.cs.LTE_RSSI : this.connectionInterface.MAV.cs.Radio_RSSI;

            int rssi = this.connectionInterface.MAV.cs.Radio_RSSI == 0 ? this.connectionInterface.MAV.cs.LTE_RSSI : this.connectionInterface.MAV.cs.Radio_RSSI;
            // The remote value falls back to the LTE remote RSSI in the same way.
            int remrssi = this.connectionInterface.MAV.cs.Radio_RemRSSI == 0 ? this.connectionInterface.MAV.cs.LTE_RemRSSI : this.connectionInterface.MAV.cs.Radio_RemRSSI;

            // Scales 0..255 to a percentage; for example, 128 gives 50.
            RXQuality = (int)Math.Round((rssi / 255.0) * 100.0);
            // TX uses the remote RSSI, so it measures how well the other end hears this link.
            TXQuality = (int)Math.Round((remrssi / 255.0) * 100.0);
        }

        /// <summary>
        /// The constructor opens only SERIAL and UDP. TLOG is handled before the switch, and the
        /// others fall to default.
        /// </summary>
        private enum CONNECTION_TYPE
        {
            SERIAL = 0,
            UDP = 1,
            TCP = 2,
            P2P = 3,
            UNKNOWN = 4
        }
    }
}
