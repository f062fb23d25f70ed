/*
 * Loads a SQL Server Compact drive model database through Entity Framework and serves its tables
 * as cached lists. Initialize finds the .SDF file, either in a platform-named folder or by a
 * depth-first search, and checks that a connection opens. It then stores the connection string and
 * builds a fresh set of Lazy loaders. Each loader opens its own context the first time its getter
 * is read and keeps the result until the next Initialize or Deinitialize. Text resources are
 * loaded into the shared Resources.TextResourceDictionary before any loader runs, since several
 * loaders resolve description ids through Resources.GetTextValue. Most getters return null while
 * no database is loaded.
 */
using RenvarelLib.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FenriRix.Base;
using FenriRix.Base.Data;
using Database.Engine.Model;
using DataModels = Database.Engine.Model;

namespace Database.Engine
{
	public class DatabaseEngine : IDatabaseEngine
	{
		#region Database interaction

		/// <summary>
		/// Entity connection string of the loaded database; null or empty means none is loaded, and
		/// every Lazy loader reads it at the moment it first runs.
		/// </summary>
		private string activeConnectionString;
		/// <summary>
		/// Connection string the shared text resource dictionary was last filled from, used to skip
		/// refilling it for the same database.
		/// </summary>
		private string textResourceConnectionString;
		/// <summary>
		/// Holds the Lazy loaders for the current database; replaced on each successful Initialize
		/// and nulled on a failed Initialize or on Deinitialize.
		/// </summary>
		private DwezModelData modelData;
		/// <summary>
		/// Folder that holds the loaded .SDF file. It is set to an empty string when the search
		/// finds no file, and GetDriveModelDirectory falls back to the application folder only when
		/// it is null.
		/// </summary>
		private string driveModelDirectory;

		public bool IsDatabaseLoaded
		{
			get
			{
				return !string.IsNullOrEmpty(this.activeConnectionString);
			}
		}

		public IEnumerable<string> GetAvailableDatabases(string folderPath)
		{
			return DatabaseEngineUtilities.GetAvailableDatabases(folderPath);
		}

		/// <summary>
		/// Maps each drive model to the platforms found for it under folderPath; a drive model
		/// listed twice makes Dictionary.Add throw.
		/// </summary>
		public IDictionary<string, List<string>> GetAvailablePlatforms(IList<string> driveModels, string folderPath)
		{
			Dictionary<string, List<string>> driveModelPlatforms = new Dictionary<string, List<string>>();

			foreach (string driveModel in driveModels)
			{
				List<string> platforms = DatabaseEngineUtilities.GetAvailablePlatforms(driveModel, folderPath) as List<string>;

				driveModelPlatforms.Add(driveModel, platforms);
			}
			return driveModelPlatforms;
		}

		public bool Initialize(string folderPath, string databaseName, string platform)
		{
			// Cleared first so that every early return leaves the engine reporting no database
			// loaded and holding no data of the previous one.
			this.activeConnectionString = null;
			this.modelData = null;

			SqlCeConnectionStringBuilder sqlCeConnectionStringBuilder = new SqlCeConnectionStringBuilder();

			if (string.IsNullOrEmpty(databaseName))
			{
				return false;
			}

			// If we're looking for a platform-specific instance, first look to see if there's a directory that matches that platform
			if (!string.IsNullOrEmpty(platform) && Directory.Exists(Path.Combine(folderPath, $"{databaseName} {platform}")))
			{
				// Example: folder C:\Models, database X and platform P give C:\Models\X P\X.SDF.
				// The file itself is not checked here, so a missing one only shows when the
				// connection fails to open.
				sqlCeConnectionStringBuilder.DataSource = Path.Combine(folderPath, $"{databaseName} {platform}", $"{databaseName}.SDF");
				this.driveModelDirectory = Path.Combine(folderPath, $"{databaseName} {platform}");
			}
			else
			{
				// Without a platform folder the name is searched depth-first; a null result
				// becomes empty so the check below ends the call.
				sqlCeConnectionStringBuilder.DataSource = FindDatabaseInDirectory($"{databaseName}.SDF", folderPath) ?? string.Empty;
				this.driveModelDirectory = (!string.IsNullOrEmpty(sqlCeConnectionStringBuilder.DataSource)) ? Path.GetDirectoryName(sqlCeConnectionStringBuilder.DataSource) : string.Empty;
			}

			if (string.IsNullOrEmpty(sqlCeConnectionStringBuilder.DataSource))
			{
				return false;
			}
			sqlCeConnectionStringBuilder.Password = "<database-password>";

			// The metadata names the conceptual, storage and mapping parts of the Entity Framework
			// model, read from resources of the loaded assemblies.
			EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder
			{
				Provider = "System.Data.SqlServerCe.4.0",
				ProviderConnectionString = sqlCeConnectionStringBuilder.ToString(),
				Metadata = "res://*/Model.DwezData.csdl|res://*/Model.DwezData.ssdl|res://*/Model.DwezData.msl"
			};

			// The connection is opened once, only to prove the file and password work, and is
			// disposed at once; on failure the error is logged and the engine stays unloaded.
			using (EntityConnection connection = new EntityConnection(entityConnectionStringBuilder.ToString()))
			{
				try
				{
					connection.Open();
				}
				catch (Exception ex)
				{
					EventLog.LogError(ex.ToString());
					return false;
				}
			}

			// Stored only after the open succeeds, so IsDatabaseLoaded turns true only for a
			// database that could be opened.
			this.activeConnectionString = entityConnectionStringBuilder.ToString();

			// Every Lazy below is new, so no value cached from the previous database is kept.
			this.modelData = new DwezModelData();

			// Text resources come first because the DriveModel and RegularParameters loaders look
			// up descriptions through Resources.GetTextValue; forcing makes a switch to a
			// different database refill them.
			this.InitializeTextResourceDictionary(forceInitialize: true);
			this.InitializeLazyProperties();

			return true;
		}

		/// <summary>
		/// Assigns one Lazy per table or derived list, and none runs here. Each opens its own
		/// DwezDataEntities on the current connection string the first time its Value is read. It
		/// builds the full list inside the using block, so nothing depends on the context after it
		/// is disposed, and then caches the list.
		/// </summary>
		private void InitializeLazyProperties()
		{
			this.modelData.BlockTabs = new Lazy<List<IBlockTab>>(() =>
			{
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					return new List<FenriRix.Base.IBlockTab>(context.BlockTabs);
				}
			});
			this.modelData.BlockSubTabs = new Lazy<List<IBlockSubTab>>(() =>
			{
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					return new List<FenriRix.Base.Data.IBlockSubTab>(context.BlockSubTabs);
				}
			});
			this.modelData.Blocks = new Lazy<List<IBlock>>(() =>
			{
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					// Include eager-loads the parameter relationships, their bit parameter infos
					// and select values, the parameter, the ports and the tab, so callers can walk
					// them after the context is disposed; inactive blocks are left out.
					return new List<IBlock>(context.Blocks.Include(b => b.BlockParameterRelationships)
										.Include(b => b.BlockParameterRelationships.Select(bpr => bpr.BitParameterInfos))
										.Include(b => b.BlockParameterRelationships.Select(bpr => bpr.BitParameterInfos.Select(bpi => bpi.BitParameterSelectValues)))
										.Include(b => b.BlockParameterRelationships.Select(bpr => bpr.Parameter))
										.Include(b => b.Ports)
										.Include(b => b.BlockTab)
										.Where(b => b.IsActive));
				}

			});
			this.modelData.SubroutinePorts = new Lazy<List<SubroutinePortInfo>>(() =>
			{
				List<SubroutinePortInfo> ports = new List<SubroutinePortInfo>();
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					int subroutineNumber = 1;
					// Only special connections of type Subroutine become subroutines. Entries missing
					// either the read or the write value are skipped and do not use up a
					// subroutine number.
					foreach (SpecialConnectionInfo specialConnectionInfo in context.SpecialConnectionInfoes.Where(sci => sci.SpecialConnectionTypeId == (int)SpecialConnectionType.Subroutine))
					{
						if (specialConnectionInfo.ReadConnectionValue.HasValue && specialConnectionInfo.WriteConnectionValue.HasValue)
						{
							// Each special connection id gives a distinct pair of negative port
							// ids: id 3 gives write -6 and read -7, and id 4 gives -8 and -9. The
							// subroutine info itself gets -1000 minus the id, here -1003, while
							// subroutineNumber counts 1, 2, 3 in query order.
							int writePortId = specialConnectionInfo.Id * -2;
							int readPortId = writePortId - 1;

							Port writePort = new Port
							{
								Id = writePortId,
								PortValue = specialConnectionInfo.WriteConnectionValue.Value,
								PortNumber = 1,
								PortTypeId = (int)FenriRix.Base.PortType.SubroutineEnd
							};
							Port readPort = new Port
							{
								Id = readPortId,
								PortValue = specialConnectionInfo.ReadConnectionValue.Value,
								PortNumber = 1,
								PortTypeId = (int)FenriRix.Base.PortType.Unknown
							};

							ports.Add(new SubroutinePortInfo(-1000 - specialConnectionInfo.Id, subroutineNumber, writePort, readPort));
							subroutineNumber++;
						}

					}
				}
				return ports;
			});
			this.modelData.DriveModel = new Lazy<DriveModel>(() =>
			{
				DriveModel driveModel = new DriveModel();
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					foreach (SystemIdentification systemIdentification in context.SystemIdentifications)
					{
						// The pattern is not anchored, so any key containing COMMETHOD followed by
						// digits, such as COMMETHOD2, counts. Enum.TryParse accepts a member name
						// or a number, methods without a description id are dropped, and every
						// such key skips the switch below.
						if (Regex.IsMatch(systemIdentification.UniqueKey, @"COMMETHOD[0-9]+"))
						{
							ConnectionMethod connectionMethod;
							if (Enum.TryParse(systemIdentification.Value, out connectionMethod))
							{
								if (systemIdentification.DescriptionId != null)
								{
									driveModel.ConnectionMethods.Add(new ConnectionMethodInfo(connectionMethod,
																	Resources.GetTextValue(systemIdentification.DescriptionId.Value, null)));
								}
							}
							continue;
						}
						else
						{
							int n = 0;
							ushort us;
							uint ui;
							// Unknown keys are ignored. Numeric values that fail to parse become
							// 0, except DWEZENVAL, which falls back to 1. A HELPFILE row without a
							// description id moves straight to the next row.
							switch (systemIdentification.UniqueKey)
							{
								case "DBNAME": driveModel.DatabaseName = systemIdentification.Value; break;
								case "PRODCODE": driveModel.ProductCode = systemIdentification.Value; break;
								case "FWMIN": driveModel.MinimumFirmwareVersion = systemIdentification.Value; break;
								case "FWMAX": driveModel.MaximumFirmwareVersion = systemIdentification.Value; break;
								case "ISCUSTOM": driveModel.IsCustom = this.GetBoolValueForString(systemIdentification.Value); break;
								case "MAXCONNSTD": driveModel.MaxStdConnections = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "MAXCONNPRO": driveModel.MaxProConnections = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "PASSWORD": driveModel.Password = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "FACTORYLVL": driveModel.FactoryAccessLevel = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "DRVINITCODE": driveModel.DriveInitCode = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "DLLNAME": driveModel.ParameterDllName = systemIdentification.Value; break;
								case "SIMULATIONDLLNAME": driveModel.ParameterSimulationDllName = systemIdentification.Value; break;
								case "HELPFILE":
									if (systemIdentification.DescriptionId == null)
										continue;
									driveModel.HelpFile = Resources.GetTextValue(systemIdentification.DescriptionId.Value, null); break;
								case "DWEZPLATFORM": driveModel.DwezPlatform = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "SIMULATIONINTERVAL": driveModel.SimulationInterval = (int.TryParse(systemIdentification.Value, out n)) ? n : 0; break;
								case "SCANTIMEENABLED": driveModel.IsScantimeEnabled = this.GetBoolValueForString(systemIdentification.Value); break;
								case "DWEZENVAL": driveModel.EnableValue = (ushort.TryParse(systemIdentification.Value, out us)) ? us : (ushort)1; break;
								case "PRODCODELEN": driveModel.ProductCodeLength = int.TryParse(systemIdentification.Value, out n) ? n : 0; break;
								case "CHECKSUMLEN":
									driveModel.ChecksumLength = (uint.TryParse(systemIdentification.Value, out ui)) ? ui : 0; break;
							}
						}

					}
				}
				return driveModel;
			});
			this.modelData.StatusParameterNames = new Lazy<Dictionary<string, string>>(() =>
			{
				Dictionary<string, string> statusParameterNames = new Dictionary<string, string>();
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					foreach (SpecialParameterStatus specialParameterStatus in context.SpecialParameterStatuses)
					{
						// The parameter id is preferred and the register number as text is the
						// fallback; a repeated UniqueKey makes Add throw.
						statusParameterNames.Add(specialParameterStatus.UniqueKey, specialParameterStatus.ParameterId ?? specialParameterStatus.RegisterNo.ToString());
					}
				}
				return statusParameterNames;
			});
			this.modelData.RegularParameters = new Lazy<List<DatabaseParameterInfo>>(() =>
			{
				List<DatabaseParameterInfo> databaseParameters = new List<DatabaseParameterInfo>();
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					foreach (Parameter parameter in context.Parameters)
					{
						// Parameters without a description details id get an empty description
						// instead of a text lookup.
						databaseParameters.Add(new DatabaseParameterInfo
						{
							ParameterId = parameter.Id,
							ParameterName = parameter.ParameterName,
							DescriptionDetails = ((parameter.DescriptionDetailsId != null) ? Resources.GetTextValue(parameter.DescriptionDetailsId.Value, null) : string.Empty)
						});
					}
					return databaseParameters;
				}
			});
			this.modelData.ScanTimeConnectionLimits = new Lazy<List<IScanTimeConnectionLimit>>(() =>
			{
				// A query failing with EntityCommandExecutionException yields an empty list
				// instead of an exception.
				try
				{
					using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
					{
						return new List<FenriRix.Base.IScanTimeConnectionLimit>(context.ScanTimeConnectionLimits);
					}
				}
				catch (EntityCommandExecutionException)
				{
					return new List<FenriRix.Base.IScanTimeConnectionLimit>();
				}
			});
			this.modelData.SpecialConnections = new Lazy<List<ISpecialConnection>>(() =>
			{
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					return new List<FenriRix.Base.ISpecialConnection>((context.SpecialConnectionInfoes));
				}
			});
			this.modelData.ConnectionParameterIds = new Lazy<List<string>>(() =>
			{
				List<string> connectionIds = new List<string>();

				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					// Keys are read into memory first so the regex can filter them; ^CON\d+$ takes
					// CON1 or CON12 but not CON or CONA1. The second query selects the parameter
					// ids of those keys, and the result is sorted by ParameterIdOrderComparer
					// rather than left in database order.
					Regex conFilter = new Regex(@"^CON\d+$");
					IEnumerable<string> allKeys = context.SpecialParameterStatuses.Select(s => s.UniqueKey).ToList();

					IEnumerable<string> keys = allKeys.Where(p => conFilter.IsMatch(p));
					List<string> conIds = context.SpecialParameterStatuses.Where(k => keys.Contains(k.UniqueKey)).Select(s => s.ParameterId).ToList();

					connectionIds.AddRange(conIds);
				}

				connectionIds.Sort(new ParameterIdOrderComparer());

				return connectionIds;
			});
			this.modelData.AnalogOutputs = new Lazy<List<IAnalogOutput>>(() =>
			{
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					// Projected within the query, so ParameterId carries the linked parameter's
					// ParameterName, not a numeric id.
					return new List<FenriRix.Base.Data.IAnalogOutput>(context.AnalogOutputs.Select(a => new DataModels.AnalogOutputInfo
					{
						Id = a.Id,
						ParameterId = a.Parameter.ParameterName,
						SelectValueOrder = a.SelectValueOrder,
						SelectValueString = a.SelectValueString,
						IsActive = a.IsActive
					}));
				}
			});
			this.modelData.AnalogOutputParameterRelationships = new Lazy<List<AnalogOutputParameterRelationshipInfo>>(() =>
			{
				List<AnalogOutputParameterRelationshipInfo> relationships = new List<AnalogOutputParameterRelationshipInfo>();

				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					// All three fields are names: the analog output's select string, its
					// parameter's name and the related parameter's name.
					relationships.AddRange(context.AnalogOutputParameterRelationships.Select(a => new FenriRix.Base.Data.AnalogOutputParameterRelationshipInfo
					{
						AnalogOutputName = a.AnalogOutput.SelectValueString,
						AnalogOutputParameterId = a.AnalogOutput.Parameter.ParameterName,
						ParameterId = a.Parameter.ParameterName
					}));
				}
				return relationships;
			});
		}

		/// <summary>
		/// Returns the first match of a depth-first search: the file directly in folderPath, then
		/// each subfolder in descending name order, so folder B is tried before A. A file lying
		/// directly in the application drive models folder is passed over, though its subfolders
		/// are still searched. Errors are logged and give null; since each level catches its own,
		/// an unreadable subfolder is skipped and the search goes on with its siblings.
		/// </summary>
		private string FindDatabaseInDirectory(string databaseFileName, string folderPath)
		{
			try
			{
				string filePath = Path.Combine(folderPath, databaseFileName);
				if (File.Exists(filePath))
				{
					if (folderPath != Directories.GetAppDriveModelsDirectoryPath())
					{
						return filePath;
					}
				}
				foreach (string subfolderPath in Directory.GetDirectories(folderPath).OrderByDescending(d => d))
				{
					string foundFilePath;
					if (!string.IsNullOrEmpty(foundFilePath = FindDatabaseInDirectory(databaseFileName, subfolderPath)))
					{
						return foundFilePath;
					}
				}
			}
			catch (Exception ex)
			{
				EventLog.LogError(ex.ToString());
			}

			return null;
		}

		/// <summary>
		/// Also clears the shared text dictionary, so the next Initialize must refill it; lists
		/// already handed to callers stay with them.
		/// </summary>
		public bool Deinitialize()
		{
			Resources.TextResourceDictionary = null;
			this.activeConnectionString = null;
			this.modelData = null;
			return true;
		}

		/// <summary>
		/// Fills Resources.TextResourceDictionary as key id to culture code to text. Without force
		/// it only fills an empty dictionary; with force it still keeps a dictionary that was
		/// filled from the same connection string.
		/// </summary>
		private void InitializeTextResourceDictionary(bool forceInitialize = false)
		{
			if (Resources.TextResourceDictionary == null || forceInitialize)
			{
				if (Resources.TextResourceDictionary != null && this.textResourceConnectionString == this.activeConnectionString)
				{
					// The connection string hasn't changed since we populated the dictionary...no need to repopulate
					return;
				}
				using (DwezDataEntities context = new DwezDataEntities(this.activeConnectionString))
				{
					// Rows are loaded with their language and then grouped by key; two values for
					// one key and culture code make ToDictionary throw.
					Resources.TextResourceDictionary = context.TextResourceValues.Include(trv => trv.Language).ToList().GroupBy(v => v.KeyId).ToDictionary(k => k.Key, k => k.ToDictionary(v => v.Language.CultureCode, v => v.Value));
					this.textResourceConnectionString = this.activeConnectionString;
				}
			}
		}

		#endregion Database interaction

		#region IDatabaseEngine implementation

		/// <summary>
		/// Each getter forces its Lazy on the first call, which runs a database query, and returns
		/// the cached list afterwards.
		/// </summary>
		public IEnumerable<IBlockTab> GetBlockTabs()
		{
			return this.modelData?.BlockTabs?.Value;
		}
		public IEnumerable<IBlockSubTab> GetBlockSubTabs()
		{
			return this.modelData?.BlockSubTabs?.Value;
		}
		public IEnumerable<IBlock> GetBlocks()
		{
			return this.modelData?.Blocks?.Value;
		}
		public IEnumerable<SubroutinePortInfo> GetSubroutinePorts()
		{
			return this.modelData?.SubroutinePorts?.Value;
		}
		public DriveModel GetDriveModelInfo()
		{
			// Since the drive model may have switched because of the platform, we need to reinitialize our text resources.
			if (this.IsDatabaseLoaded)
			{
				this.InitializeTextResourceDictionary(forceInitialize: true);
			}
			return this.modelData?.DriveModel?.Value;
		}
		public string GetDriveModelDirectory()
		{
			return this.driveModelDirectory ?? Directories.GetAppDriveModelsDirectoryPath();
		}
		public Dictionary<string, string> GetStatusParameterNames()
		{
			return this.modelData?.StatusParameterNames?.Value;
		}
		public IEnumerable<IScanTimeConnectionLimit> GetScanTimeConnectionLimits()
		{
			return this.modelData?.ScanTimeConnectionLimits?.Value;
		}
		public IEnumerable<ISpecialConnection> GetSpecialConnections()
		{
			return this.modelData?.SpecialConnections?.Value;
		}
		public IEnumerable<string> GetConnectionParameterIds()
		{
			return this.modelData?.ConnectionParameterIds?.Value;
		}
		public List<DatabaseParameterInfo> GetDatabaseParameters()
		{
			return this.modelData?.RegularParameters?.Value;
		}
		public List<IAnalogOutput> GetAnalogOutputs()
		{
			return this.modelData?.AnalogOutputs?.Value;
		}
		/// <summary>
		/// Uses the first output whose select string matches; gives an empty string when none
		/// matches or no database is loaded.
		/// </summary>
		public string GetAnalogOutputParameterId(string selVal)
		{
			return this.GetAnalogOutputs()?.FirstOrDefault(o => o.SelectValueString == selVal)?.ParameterId ?? string.Empty;
		}
		public string GetAnalogOutputSelectValue(string parameterId)
		{
			IAnalogOutput analogOutput = this.GetAnalogOutputs()?.FirstOrDefault(o => o.ParameterId == parameterId);
			// An inactive output counts as missing and gives an empty string.
			if (analogOutput == null || !analogOutput.IsActive)
			{
				return string.Empty;
			}
			return (analogOutput?.SelectValueString) ?? string.Empty;
		}
		public int GetAnalogOutputSelectValueOrder(string parameterId)
		{
			IAnalogOutput analogOutput = this.GetAnalogOutputs()?.FirstOrDefault(o => o.ParameterId == parameterId);
			// Gives 0 when no output has that parameter id or no database is loaded.
			return (int)(analogOutput?.SelectValueOrder).GetValueOrDefault();
		}
		public IEnumerable<AnalogOutputParameterRelationshipInfo> GetAnalogOutputParameterRelationships()
		{
			return this.modelData?.AnalogOutputParameterRelationships?.Value;
		}

		/// <summary>
		/// Collects every parameter id referenced by any block, with duplicates removed; the order
		/// of the returned list follows the HashSet and is not sorted.
		/// </summary>
		public List<string> GetParametersToReset()
		{
			HashSet<string> parameters = new HashSet<string>();
			this.GetBlocks().ToList().ForEach(b =>
			{
				if (b.ParameterIds != null)
				{
					parameters.UnionWith(b.ParameterIds);
				}
			});
			return parameters.ToList();
		}

		#endregion IDatabaseEngine implementation

		#region Utility

		/// <summary>
		/// Only 1, TRUE and YES, with the words in any letter case, give true; values such as 0, Y
		/// or an empty string give false.
		/// </summary>
		private bool GetBoolValueForString(string value)
		{
			if (value == "1" || value.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase) ||
				value.Equals("YES", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}

		#endregion Utility
	}
}
