using System.Collections.Generic;

namespace torsaFen.GDCommon
{
    /// <summary>
    /// A vehicle reachable over several links at once: UDP endpoints, or channels given as connection
    /// strings ("udp://ADDR:PORT:LISTENPORT:KEY", "serial://PORT:BAUD").
    /// </summary>
    public class UavSystem
    {
        public string UavSystemName { get; set; } = "";
        public List<ConnectionEndpoint> Endpoints { get; set; } = new List<ConnectionEndpoint>();
        public List<string> Channels { get; set; } = new List<string>();
    }
}
