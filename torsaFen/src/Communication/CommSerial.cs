/*
 * Wraps a SerialPort, and when SerialPort.Open throws an IOException and a file exists at
 * PortName, opens that path as a FileStream instead. In that file mode, a background thread copies
 * everything it reads into a shared byte queue. BytesToRead and Read drain that queue under a
 * lock, so they return at once, while writes go straight to the file and are flushed. Whether
 * device is null decides the mode for every member, and Close clears it so the reader thread's
 * loop condition fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace torsaFen.Communication
{
    /// <summary>
    /// A serial port. Where the port refuses the modem-line settings (a pseudo-terminal under Mono:
    /// "Inappropriate ioctl for device"), the device is read and written as a plain file instead.
    /// </summary>
    public class CommSerial : ICommsSerial
    {
        /// <summary>
        /// These 500 ms timeouts apply only in port mode; the file path has no read timeout, and
        /// its queue never waits.
        /// </summary>
        private readonly SerialPort port = new SerialPort() { ReadTimeout = 500, WriteTimeout = 500 };
        private FileStream device;
        private readonly Queue<byte> received = new Queue<byte>();

        public string PortName { get { return port.PortName; } set { port.PortName = value; } }
        public int BaudRate { get { return port.BaudRate; } set { port.BaudRate = value; } }
        public bool DtrEnable { get { return port.DtrEnable; } set { port.DtrEnable = value; } }
        public bool IsOpen => port.IsOpen || device != null;
        public int BytesToRead
        {
            get
            {
                if (device != null)
                    lock (received) return received.Count;
                return port.IsOpen ? port.BytesToRead : 0;
            }
        }

        public void Open()
        {
            if (IsOpen)
                return;
            try
            {
                port.Open();
            }
            catch (IOException) when (File.Exists(PortName))
            {
                // A buffer size of 1 disables FileStream buffering, so each Write reaches the
                // device directly.
                device = new FileStream(PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                // The thread keeps its own reference so it can compare it with device and stop
                // once Close or a later Open replaces it.
                var stream = device;
                new Thread(() => ReadDevice(stream)) { IsBackground = true, Name = "Serial " + PortName }.Start();
            }
        }

        private void ReadDevice(FileStream stream)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                // The loop ends when device no longer matches, when Read returns 0 at end of file,
                // or through the exception a closed stream throws.
                while (device == stream && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    lock (received)
                        for (int i = 0; i < n; i++)
                            received.Enqueue(buffer[i]);
            }
            catch (Exception) { } // closed
        }

        public void Close()
        {
            if (port.IsOpen)
                port.Close();
            // device is cleared before the stream closes, so the reader thread's identity check
            // fails as well as its blocked Read.
            var d = device;
            device = null;
            d?.Close();
            // Bytes left over from this session are dropped, so a reopen starts with an empty
            // queue.
            lock (received) received.Clear();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (device == null)
                return port.Read(buffer, offset, count);
            lock (received)
            {
                // Returns 0 when the queue is empty instead of waiting.
                int n = Math.Min(count, received.Count);
                for (int i = 0; i < n; i++)
                    buffer[offset + i] = received.Dequeue();
                return n;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (device == null)
            {
                port.Write(buffer, offset, count);
                return;
            }
            device.Write(buffer, offset, count);
            device.Flush();
        }

        public override string ToString() => "serial " + PortName + ":" + BaudRate;
    }
}
