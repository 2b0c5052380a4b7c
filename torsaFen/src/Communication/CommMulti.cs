using System;
using System.Collections.Generic;
using System.Linq;

namespace torsaFen.Communication
{
    /// <summary>
    /// Several links to one vehicle. Writes go out on every open link; MAVLinkInterface reads each link
    /// with its own parser.
    /// </summary>
    public class CommMulti : ICommsSerial
    {
        public List<ICommsSerial> Streams { get; } = new List<ICommsSerial>();

        public CommMulti(IEnumerable<ICommsSerial> streams)
        {
            Streams.AddRange(streams);
        }

        public string PortName { get { return string.Join(", ", Streams.Select(s => s.ToString())); } set { } }
        public int BaudRate { get; set; }
        public bool DtrEnable { get { return false; } set { foreach (var s in Streams) s.DtrEnable = value; } }
        public bool IsOpen => Streams.Any(s => s.IsOpen);
        public int BytesToRead => Streams.Sum(s => s.IsOpen ? s.BytesToRead : 0);

        /// <summary> Opens every link it can; fails only when none opens. </summary>
        public void Open()
        {
            Exception last = null;
            foreach (var s in Streams)
            {
                try { s.Open(); }
                catch (Exception e) { last = e; }
            }
            if (!IsOpen && last != null)
                throw last;
        }

        public void Close()
        {
            foreach (var s in Streams)
                s.Close();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            var s = Streams.FirstOrDefault(x => x.IsOpen && x.BytesToRead > 0);
            return s == null ? 0 : s.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            foreach (var s in Streams.Where(x => x.IsOpen))
            {
                try { s.Write(buffer, offset, count); }
                catch { } // one broken link must not stop the others
            }
        }

        public override string ToString() => PortName;
    }
}
