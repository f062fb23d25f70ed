using System.Collections.Generic;
using System.ComponentModel.Composition;
using FenriRix.Base.Data;
using FenriRix.Enums;

namespace FenriRix.Base
{
    /// <summary>
    /// Exported to MEF like the other engines.
    /// </summary>
    [InheritedExport]
    public interface ICompilationEngine
    {
        /// <summary>
        /// Must run before PreCompile or CompileConnections.
        /// </summary>
        bool Initialize(IEnumerable<IBlock> templateBlocks, IEnumerable<ISpecialConnection> tempRegisters, IEnumerable<string> connectionParamIds);
        bool Deinitialize();
        /// <summary>
        /// Returns an error list. An empty result means the groups passed the checks.
        /// </summary>
        IEnumerable<CompilationError> PreCompile(List<BlockGroup> blockGroups);
        /// <summary>
        /// maxConnections and selectedScanTime bound the compiled connections.
        /// </summary>
        CompilationResult CompileConnections(List<BlockGroup> blockGroups, int maxConnections, int selectedScanTime);
        /// <summary>
        /// Rebuilds a program from the connectors read from the drive.
        /// </summary>
        UploadedProgram Decompile(List<UploadedConnector> connectors, List<SubroutinePortInfo> availableSubroutines);
        event System.EventHandler<double> UploadProgressChanged;
        event System.EventHandler<UploadStage> UploadDescriptionChanged;
    }
}
