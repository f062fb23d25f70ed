using FenriRix.Base;

namespace FenriRix.Base
{
    /// <summary>
    /// Class to update the block's compiled details.
    /// </summary>
    public class CompiledConnector
    {
        /// <summary>
        /// The parameter to which the block is connected.
        /// </summary>
        public string ParameterId { get; set; }

        /// <summary>
        /// The connection number.
        /// </summary>
        public int ConnectionNumber { get; set; }

        /// <summary>
        /// The register value.
        /// </summary>
        public int RegisterValue { get; set; }

        /// <summary>
        /// The register number.
        /// </summary>
        public string RegisterDescription { get; set; }

        /// <summary>
        /// The block Id.
        /// </summary>
        public int BlockId { get; set; }

        /// <summary>
        /// The block Number.
        /// </summary>
        public int BlockNumber { get; set; }

        /// <summary>
        /// The port Id.
        /// </summary>
        public int PortId { get; set; }

        /// <summary>
        /// The constructor that initializes the CompiledConnector object.
        /// </summary>
        /// <param name="connectionNumber">The connection number.</param>
        /// <param name="parameterId">The parameter to which the block is connected.</param>
        /// <param name="registerValue">The register value.</param>
        /// <param name="registerDescription">The register number.</param>
        /// <param name="blockId">The block Id.</param>
        /// <param name="blockNumber">The block Number.</param>
        /// <param name="portId">The port Id.</param>
        public CompiledConnector(int connectionNumber, string parameterId, int registerValue, string registerDescription,
            int blockId, int blockNumber, int portId)
        {
            // Values are stored unchecked; the setters stay public so later compile steps can
            // update them.
            ConnectionNumber = connectionNumber;
            ParameterId = parameterId;
            RegisterValue = registerValue;
            RegisterDescription = registerDescription;
            BlockId = blockId;
            BlockNumber = blockNumber;
            PortId = portId;
        }
    }
}
