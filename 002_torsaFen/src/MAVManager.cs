using DLogger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torsaFen {
    /// <summary>
    /// Holds connections keyed by ConnectionName. Changes take the list lock, but Find and Contains
    /// read without it.
    /// </summary>
    class MAVManager {

        private List<MAVConnection> connections = new List<MAVConnection>();

        public bool AddConnection(MAVConnection connectionInterface) {
            // A connection whose constructor failed has an empty name and is rejected here.
            if (string.IsNullOrEmpty(connectionInterface.ConnectionName))
                return false;

            var removeIf = connections.Find(x => x.ConnectionName.Equals(connectionInterface.ConnectionName));

            // With the same name, the new connection is started and added before the old one is
            // stopped and removed.
            if (removeIf != null) {
                lock (connections)
                {
                    connectionInterface.StartConnectionThread();
                    connections.Add(connectionInterface);

                    removeIf.StopConnectionThread();
                    connections.Remove(removeIf);
                }

                return true;
            }

            lock (connections)
            {
                connectionInterface.StartConnectionThread();
                connections.Add(connectionInterface);
            }

            return true;
        }

        public bool RemoveConnection(MAVConnection connectionInterface) {
            if (connections.Contains(connectionInterface))
            {
                lock (connections)
                {
                    connectionInterface.StopConnectionThread();
                    connections.Remove(connectionInterface);
                }

                return true;
            }

            return false;
        }

        public bool RemoveConnectionByName(string name) {
            var removeIf = connections.Find(x => x.ConnectionName.Equals(name));

            if (removeIf != null) {
                lock (connections)
                {
                    removeIf.StopConnectionThread();
                    connections.Remove(removeIf);
                }

                return true;
            }

            return false;
        }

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

        public void StopAllConnections() {
            lock (connections)
            {
                foreach (var connection in connections)
                    connection.StopConnectionThread();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<MAVConnection> GetAllConnections() => connections;

        public MAVConnection GetByName(string name) {
            return connections.Find(x => x.ConnectionName.Equals(name));
        }
    }
}
