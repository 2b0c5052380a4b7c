namespace torsaFen.Communication
{
    /// <summary> A byte link to the vehicle: serial port, UDP socket, log replay, or several at once. </summary>
    public interface ICommsSerial
    {
        string PortName { get; set; }
        int BaudRate { get; set; }
        bool DtrEnable { get; set; }
        bool IsOpen { get; }
        int BytesToRead { get; }

        void Open();
        void Close();
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
    }
}
