using System.Xml;

namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// Stores the position of the prior transaction which was read by the 
    /// transaction iterator object.
    /// </summary>
    internal class ReaderPositionState
    {
        /// <summary>
        /// Store the current node list.
        /// </summary>
        public XmlNodeList CurrentNodes { get; set; }

        /// <summary>
        /// Store the current node.
        /// </summary>
        public XmlNode CurrentNode { get; set; }

        /// <summary>
        /// Store the current id.
        /// </summary>
        public string CurrentId { get; set; }

        /// <summary>
        /// Store the current position.
        /// </summary>
        public int CurrentPosition { get; set; }
    }
}
