using System.Collections.Generic;
using FenriRix.Base.Enums;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that represents the result of a compilation.
    /// </summary>
    public class CompilationResult
    {
        /// <summary>
        /// Represents whether the compilation succeeded or not.
        /// </summary>
        public bool Successful { get; private set; }

        /// <summary>
        /// The error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The type of messages to be displayed.
        /// </summary>
        public CompilationErrorType CompilationErrorType { get; set; }

        /// <summary>
        /// The list of connectors to be compiled.
        /// </summary>
        public IEnumerable<CompiledConnector> CompiledConnectors { get; private set; }

        /// <summary>
        /// The number (as "NAXX") of the next register available after all of the connections have been compiled.
        /// </summary>
        public string NextAvailableRegister { get; private set; }

        /// <summary>
        /// The list of connections among the blocks compiled.
        /// </summary>
        public IEnumerable<CompiledConnection> CompiledConnections { get; private set; }

        /// <summary>
        /// Temporary register to perform the PulseCount Sum operation.
        /// </summary>
        public IEnumerable<CompiledConnection> TempRegisterConnections { get; private set; }

        /// <summary>
        /// The checksum byte array.
        /// </summary>
        public byte[] CheckSum { get; private set; }

        /// <summary>
        /// Constructor that initializes the CompilationResult object.
        /// </summary>
        /// <param name="compiledConnectors">The list of connectors to be compiled.</param>
        /// <param name="compiledConnections">The list of connections among the blocks compiled.</param>
        /// <param name="tempRegisterConnections">Temporary register to perform the PulseCount Sum operation.</param>
        /// <param name="checkSum">The checksum byte array.</param>
        /// <param name="nextRegister">The next available register.</param>
        public CompilationResult(IEnumerable<CompiledConnector> compiledConnectors, IEnumerable<CompiledConnection> compiledConnections, IEnumerable<CompiledConnection> tempRegisterConnections, byte[] checkSum, string nextRegister)
        {
            // Only this constructor sets Successful to true. On failure, CheckSum, connections and
            // NextAvailableRegister stay null.
            Successful = true;
            CompiledConnectors = compiledConnectors;
            CompiledConnections = compiledConnections;
            TempRegisterConnections = tempRegisterConnections;
            CheckSum = checkSum;
            NextAvailableRegister = nextRegister;
        }

        /// <summary>
        /// Constructor that initializes the CompilationResult object.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public CompilationResult(string errorMessage)
        {
            // Failure with free text; CompilationErrorType keeps its default value.
            Successful = false;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Constructor that initializes the CompilationResult object.
        /// </summary>
        /// <param name="compilationErrorType">The type of messages to be displayed.</param>
        /// <param name="compiledConnectors">The list of compiled connectors.</param>
        public CompilationResult(CompilationErrorType compilationErrorType, IEnumerable<CompiledConnector> compiledConnectors = null)
        {
            // Failure by type. The connectors compiled so far can be passed on, so callers must
            // allow for CompiledConnectors being null here.
            Successful = false;
            CompilationErrorType = compilationErrorType;
            CompiledConnectors = compiledConnectors;
        }
    }
}
