/*
 * Reads blocks, tabs and drive model data from a database in a folder. GetAvailableDatabases and
 * GetAvailablePlatforms take the folder path themselves, while Initialize picks one database and
 * platform; the argument-free getters below take no location, so they read what Initialize
 * selected.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using FenriRix.Base.Data;

namespace FenriRix.Base
{
    [InheritedExport]
    public interface IDatabaseEngine
    {
        #region Database
        bool IsDatabaseLoaded { get; }

        IEnumerable<string> GetAvailableDatabases(string folderPath);

        IDictionary<string, List<string>> GetAvailablePlatforms(IList<string> driveModels, string folderPath);

        bool Initialize(string folderPath, string databaseName, string platform);

        bool Deinitialize();
        #endregion

        #region Blocks & Block Tabs
        IEnumerable<IBlock> GetBlocks();

        IEnumerable<SubroutinePortInfo> GetSubroutinePorts();

        IEnumerable<IBlockTab> GetBlockTabs();

        IEnumerable<IBlockSubTab> GetBlockSubTabs();
        #endregion

        #region Drive Model Info
        DriveModel GetDriveModelInfo();

        Dictionary<string, string> GetStatusParameterNames();

        List<DatabaseParameterInfo> GetDatabaseParameters();

        IEnumerable<ISpecialConnection> GetSpecialConnections();

        IEnumerable<string> GetConnectionParameterIds();

        List<IAnalogOutput> GetAnalogOutputs();

        /// <summary>
        /// GetAnalogOutputParameterId and GetAnalogOutputSelectValue map between a select value
        /// string and a parameter id in opposite directions.
        /// </summary>
        string GetAnalogOutputParameterId(string selVal);

        string GetAnalogOutputSelectValue(string parameterId);

        int GetAnalogOutputSelectValueOrder(string parameterId);

        /// <summary>
        /// Each limit ties a scan time select value to a number of connections.
        /// </summary>
        IEnumerable<IScanTimeConnectionLimit> GetScanTimeConnectionLimits();

        IEnumerable<AnalogOutputParameterRelationshipInfo> GetAnalogOutputParameterRelationships();

        List<string> GetParametersToReset();

        string GetDriveModelDirectory();
        #endregion
    }
}
