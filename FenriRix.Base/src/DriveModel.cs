using System.Collections.Generic;
using FenriRix.Base.Data;


namespace FenriRix.Base
{
    /// <summary>
    /// Settings for one drive model, read from its database. The initialisers give
    /// SimulationInterval 500 ms, EnableValue 1 and ChecksumLength 16 when the source leaves them
    /// unset.
    /// </summary>
    public class DriveModel
    {
        /// <summary>
        /// Gets the name of the database that is storing drive model data.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets the product code of the drive model.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Gets the lowest firmware version that supports this drive model.
        /// </summary>
        public string MinimumFirmwareVersion { get; set; }

        /// <summary>
        /// Gets the highest firmware version that supports this drive model.
        /// </summary>
        public string MaximumFirmwareVersion { get; set; }

        /// <summary>
        /// Gets a value indicating whether the model is a custom database.
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of Instances for Standard Connections
        /// </summary>
        public int MaxStdConnections { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of Instances for Prommable Connections
        /// </summary>
        public int MaxProConnections { get; set; }

        /// <summary>
        /// Gets or sets the connection constrains that defines how to maps are allocated to memory locations.
        /// </summary>
        public List<ConnectionMethodInfo> ConnectionMethods { get; set; } = new List<ConnectionMethodInfo>();
        /// <summary>
        /// SVC Password for the drive
        /// </summary>
        public int Password { get; set; }
        /// <summary>
        /// SVC Factory access Level for the drive (MPE720-X and MPE-IN)
        /// </summary>
        public int FactoryAccessLevel { get; set; }
        /// <summary>
        /// Initialization Code for Cyclic Transmission (MPE720-X and MPE-IN) can also be used for Demo window 
        /// </summary>
        public int DriveInitCode { get; set; }    
        /// <summary>
        /// File Name of the MemolinkB-Parameter DLL 
        /// </summary>
        public string ParameterDllName { get; set; }
        /// <summary>
        /// File Name of the MemolinkB-Parameter DLL for Offline Operation
        /// </summary>
        public string ParameterSimulationDllName { get; set; }
        /// <summary>
        /// File Name of the Help File
        /// </summary>
        public string HelpFile { get; set; }
        /// <summary>
        /// The amount of time to wait between sending/receiving UDP packets in ms
        /// </summary>
        public int SimulationInterval { get; set; } = 500;
        /// <summary>
        /// The value to write to the enable cell (drive) to execute/enable cycle on the drive
        /// </summary>
        public ushort EnableValue { get; set; } = 1;
        /// <summary>
        /// The platform the drive model is applicable to (DWEZ or MP3300)
        /// </summary>
        public int DwezPlatform { get; set; }
        /// <summary>
        /// The number of bytes at the end of the checksum map that the io control loop should not compare
        /// </summary>
        public uint ChecksumLength { get; set; } = 16;
        /// <summary>
        /// Whether a scantime should be calculated to block connection method maxAddress values.
        /// </summary>
        public bool IsScantimeEnabled { get; set; }
        /// <summary>
        /// The number of characters the drive ProductCode should have. Often these are trimmed in the RTC due to Id type conflicts/
        /// </summary>
        public int ProductCodeLength { get; set; }
    }
}
