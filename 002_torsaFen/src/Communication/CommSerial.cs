using System.IO.Ports;

namespace torsaFen.Communication
{
    public class CommSerial : ICommsSerial
    {
        private readonly SerialPort port = new SerialPort() { ReadTimeout = 500, WriteTimeout = 500 };

        public string PortName { get { return port.PortName; } set { port.PortName = value; } }
        public int BaudRate { get { return port.BaudRate; } set { port.BaudRate = value; } }
        public bool DtrEnable { get { return port.DtrEnable; } set { port.DtrEnable = value; } }
        public bool IsOpen => port.IsOpen;
        public int BytesToRead => port.IsOpen ? port.BytesToRead : 0;

        public void Open()
        {
            if (!port.IsOpen)
                port.Open();
        }

        public void Close()
        {
            if (port.IsOpen)
                port.Close();
        }

        public int Read(byte[] buffer, int offset, int count) => port.Read(buffer, offset, count);

        public void Write(byte[] buffer, int offset, int count) => port.Write(buffer, offset, count);

        public override string ToString() => "serial " + PortName + ":" + BaudRate;
    }
}
