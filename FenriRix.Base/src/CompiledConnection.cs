using FenriRix.Base;

namespace FenriRix.Base
{
    /// <summary>
    /// Class with every compiled connection info.
    /// </summary>
    public class CompiledConnection
    {
        /// <summary>
        /// The source connector (The output port of the link).
        /// </summary>
        public CompiledConnector SourceConnector;

        /// <summary>
        /// The target connector (The input port of the link).
        /// </summary>
        public CompiledConnector TargetConnector;

        /// <summary>
        /// The link that represents the connection.
        /// </summary>
        public IBlockLink Link;

        /// <summary>
        /// Constructor that initializes the CompiledConnection object.
        /// </summary>
        /// <param name="sourceConnector">The source connector (The output port of the link).</param>
        /// <param name="targetConnector">The target connector (The input port of the link).</param>
        /// <param name="link">The link that represents the connection.</param>
        public CompiledConnection(CompiledConnector sourceConnector, CompiledConnector targetConnector, IBlockLink link)
        {
            // Fields are public and mutable, so a later change is seen by every holder of this
            // object.
            SourceConnector = sourceConnector;
            TargetConnector = targetConnector;
            Link = link;
        }
    }
}
