namespace torsaFen.GDCommon
{
    /// <summary> One UDP link of a UAV system: vehicle address and port, own listening port, base64 AES key. </summary>
    public class ConnectionEndpoint
    {
        public string Address { get; set; } = "";
        public string Port { get; set; } = "";
        public string ListeningPort { get; set; } = "";
        public string Key { get; set; } = "";
    }
}
