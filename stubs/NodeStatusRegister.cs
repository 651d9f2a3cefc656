// Stands in for the register of the media server nodes seen on the network: the nodes are
// listed in OBDATRA_NODES (separator ';'), by default this machine alone. A node's shares are
// the folders /node/Music and /node/Video.
using System;
using System.Collections;
using Torrimex.Obdatra.LogicalDiskHelpers;

namespace Torrimex.Obdatra.ServerStatusTracking
{
    /// <summary>
    /// The media server nodes that are available.
    /// </summary>
    public class NodeStatusRegister
    {
        private static NodeStatusRegister _instance = new NodeStatusRegister();

        public static NodeStatusRegister Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The node names, read from OBDATRA_NODES on each call.
        /// </summary>
        public ArrayList AvailableNodes
        {
            get
            {
                string[] nodes = RemovableDriveHelper.ReadList("OBDATRA_NODES");
                return new ArrayList(nodes.Length == 0 ? new string[] { Environment.MachineName } : nodes);
            }
        }
    }
}
