using System.Collections.Generic;

namespace torsaFen.GDCommon
{
    /// <summary>
    /// One saved connection (a .uav file, JSON). Either a single UDP link (Address, Port, ListeningPort,
    /// Key = base64 AES-256 key or empty) or a list of UAV systems.
    /// </summary>
    public class ConnectionConfig
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Port { get; set; }
        public string ListeningPort { get; set; }
        public string Key { get; set; }
        public string SystemID { get; set; }
        public List<UavSystem> Uavs { get; set; } = new List<UavSystem>();
    }
}
