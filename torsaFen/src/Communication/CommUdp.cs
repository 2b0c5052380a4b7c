/*
 * Carries the byte stream as UDP datagrams. Write sends each requested slice as one datagram to
 * the endpoint resolved in Open. BytesToRead and Read fetch a new datagram only after the previous
 * one is fully consumed, and only if one is already waiting, so they never block. With a non-empty
 * key, each datagram is encrypted under a fresh IV sent in front of it. Received datagrams that
 * are too short or fail to decrypt are dropped. Close nulls the client first, which turns Write
 * and ReceiveDatagram into no-ops.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace torsaFen.Communication
{
    /// <summary>
    /// MAVLink over UDP: sends to DestIP:DestPort, receives on ListenPort (any free port when empty).
    /// With a key, every datagram is AES-CBC (AES-256 for a 32-byte key) with its random 16-byte IV in front.
    /// </summary>
    public class CommUdp : ICommsSerial
    {
        private readonly byte[] key;
        private UdpClient client;
        private IPEndPoint destination;
        private byte[] rxData = new byte[0];
        private int rxPos;

        public string DestIP { get; set; } = "";
        public string DestPort { get; set; } = "";
        public string ListenPort { get; set; } = "";

        public CommUdp(byte[] key)
        {
            // A null key is treated as empty, which means datagrams are sent and received as plain
            // bytes.
            this.key = key ?? new byte[0];
        }

        /// <summary>
        /// The setter ignores its value; the name is always built from DestIP and DestPort.
        /// </summary>
        public string PortName { get { return DestIP + ":" + DestPort; } set { } }
        public int BaudRate { get; set; }
        public bool DtrEnable { get; set; }
        public bool IsOpen => client != null;

        public int BytesToRead
        {
            get
            {
                if (rxPos >= rxData.Length)
                    ReceiveDatagram();
                return rxData.Length - rxPos;
            }
        }

        public void Open()
        {
            if (client != null)
                return;
            int listenPort;
            // An empty or non-numeric ListenPort leaves 0, which binds to any free port.
            int.TryParse(ListenPort, out listenPort);
            IPAddress address;
            if (!IPAddress.TryParse(DestIP, out address))
                address = Dns.GetHostAddresses(DestIP).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            // int.Parse throws on a non-numeric DestPort before the client is created, so IsOpen
            // stays false.
            destination = new IPEndPoint(address, int.Parse(DestPort));
            client = new UdpClient(new IPEndPoint(IPAddress.Any, listenPort));
        }

        public void Close()
        {
            var c = client;
            client = null;
            c?.Close();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (rxPos >= rxData.Length)
                ReceiveDatagram();
            int n = Math.Min(count, rxData.Length - rxPos);
            Buffer.BlockCopy(rxData, rxPos, buffer, offset, n);
            rxPos += n;
            return n;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var c = client;
            if (c == null)
                return;
            // Without a key, exactly the requested slice is copied into its own array.
            byte[] datagram = key.Length > 0 ? Encrypt(buffer, offset, count) : buffer.Skip(offset).Take(count).ToArray();
            c.Send(datagram, datagram.Length, destination);
        }

        private void ReceiveDatagram()
        {
            var c = client;
            // When nothing is waiting, rxData stays exhausted, so BytesToRead reports 0.
            if (c == null || c.Available == 0)
                return;
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] datagram;
            try
            {
                datagram = c.Receive(ref from);
            }
            catch (SocketException)
            {
                return; // e.g. an ICMP "port unreachable" reported for an earlier send
            }
            if (key.Length > 0)
            {
                try { datagram = Decrypt(datagram); }
                catch (CryptographicException) { return; } // wrong key or not encrypted
            }
            // The new datagram replaces the buffer, since everything in the old one has already
            // been read.
            rxData = datagram;
            rxPos = 0;
        }

        private byte[] Encrypt(byte[] data, int offset, int count)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.GenerateIV();
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    // For example, a 20-byte packet is padded to 32 bytes of ciphertext, giving a
                    // 48-byte datagram with the IV in front.
                    byte[] cipher = enc.TransformFinalBlock(data, offset, count);
                    byte[] result = new byte[16 + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, 16);
                    Buffer.BlockCopy(cipher, 0, result, 16, cipher.Length);
                    return result;
                }
            }
        }

        private byte[] Decrypt(byte[] datagram)
        {
            // The smallest valid datagram is the 16-byte IV plus one 16-byte cipher block.
            if (datagram.Length < 32)
                throw new CryptographicException("Datagram too short.");
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.IV = datagram.Take(16).ToArray();
                using (ICryptoTransform dec = aes.CreateDecryptor())
                    return dec.TransformFinalBlock(datagram, 16, datagram.Length - 16);
            }
        }

        /// <summary>
        /// The listen port is appended only when one was set.
        /// </summary>
        public override string ToString() => "udp " + DestIP + ":" + DestPort + (ListenPort.Length > 0 ? "/" + ListenPort : "");
    }
}
