/*
 * Manages MAVConnection objects, starting a connection's thread when it is added and stopping it
 * when it is removed. Names are compared with string Equals, so matching is case-sensitive, and
 * adding a name already present replaces the old entry.
 */
using DLogger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torsaFen {
    /// <summary>
    /// Holds connections keyed by ConnectionName. Lookups and changes take the list lock;
    /// GetAllConnections hands out the live list.
    /// </summary>
    class MAVManager {

        private List<MAVConnection> connections = new List<MAVConnection>();

        /// <summary>
        /// Returns false only for a null or empty name; every other call adds the connection and
        /// returns true.
        /// </summary>
        public bool AddConnection(MAVConnection connection) {
            if (string.IsNullOrEmpty(connection.ConnectionName))
                return false;

            lock (connections)
            {
                var existing = connections.Find(x => x.ConnectionName.Equals(connection.ConnectionName));

                if (existing != null) {
                    // The new connection is started and added before the old one is stopped and
                    // removed, so for a moment both run and two entries share the name.
                    connection.StartConnectionThread();
                    connections.Add(connection);

                    existing.StopConnectionThread();
                    connections.Remove(existing);

                    return true;
                }

                connection.StartConnectionThread();
                connections.Add(connection);

                return true;
            }
        }

        /// <summary>
        /// Only a connection found in the list is stopped; otherwise it is left alone and false is
        /// returned.
        /// </summary>
        public bool RemoveConnection(MAVConnection connection) {
            lock (connections)
            {
                if (connections.Contains(connection))
                {
                    connection.StopConnectionThread();
                    connections.Remove(connection);

                    return true;
                }

                return false;
            }
        }

        public bool RemoveConnectionByName(string name) {
            lock (connections)
            {
                var existing = connections.Find(x => x.ConnectionName.Equals(name));

                if (existing != null) {
                    existing.StopConnectionThread();
                    connections.Remove(existing);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Stops every thread before clearing, and always returns true.
        /// </summary>
        public bool RemoveAll() {
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    connection.StopConnectionThread();
                }

                connections.Clear();
            }

            return true;
        }

        public void StartAllConnections() {
            lock (connections)
            {
                foreach (var connection in connections)
                    connection.StartConnectionThread();
            }
        }

        /// <summary>
        /// Entries stay in the list, so StartAllConnections can restart them later.
        /// </summary>
        public void StopAllConnections() {
            lock (connections)
            {
                foreach (var connection in connections)
                    connection.StopConnectionThread();
            }
        }

        /// <summary>
        /// The returned list is the same object the other methods lock on, so enumerating it
        /// without that lock can overlap an add or remove.
        /// </summary>
        public List<MAVConnection> GetAllConnections() => connections;

        /// <summary>
        /// Returns null when no connection has this name.
        /// </summary>
        public MAVConnection GetByName(string name) {
            lock (connections)
                return connections.Find(x => x.ConnectionName.Equals(name));
        }
    }
}
