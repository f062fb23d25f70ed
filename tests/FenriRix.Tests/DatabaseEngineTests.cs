using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Database.Engine;
using FenriRix.Base;
using Xunit;

namespace FenriRix.Tests
{
    /// <summary>
    /// The database engine on the sample drive model QZ300 (platform 1) that the build lays in
    /// DriveModels beside the test assemblies.
    /// </summary>
    public class DatabaseEngineTests
    {
        private static readonly string DriveModels = Path.Combine(Path.GetDirectoryName(typeof(DatabaseEngineTests).Assembly.Location), "DriveModels");

        /// <summary>
        /// Skips a test where the native SQLite library (shipped for x86-64 Linux) can't load.
        /// </summary>
        public sealed class SqliteFactAttribute : FactAttribute
        {
            private static readonly Lazy<string> SkipReason = new Lazy<string>(() =>
            {
                try
                {
                    using (var connection = new SQLiteConnection("Data Source=:memory:"))
                        connection.Open();
                    return null;
                }
                catch (Exception ex)
                {
                    return "The native SQLite library can't load here: " + ex.GetType().Name;
                }
            });

            public SqliteFactAttribute()
            {
                this.Skip = SkipReason.Value;
            }
        }

        private static DatabaseEngine Open()
        {
            var engine = new DatabaseEngine();
            Assert.True(engine.Initialize(DriveModels, "QZ300", "1"));
            return engine;
        }

        [Fact]
        public void TheSampleModelIsListedWithItsPlatform()
        {
            var engine = new DatabaseEngine();
            var models = engine.GetAvailableDatabases(DriveModels).ToList();
            Assert.Equal(new[] { "QZ300" }, models);
            Assert.Equal(new[] { "1" }, engine.GetAvailablePlatforms(models, DriveModels)["QZ300"]);
        }

        [SqliteFact]
        public void InitializeOpensTheModelOfAPlatformAndRefusesAMissingDatabase()
        {
            var engine = Open();
            Assert.True(engine.IsDatabaseLoaded);
            Assert.Equal(Path.Combine(DriveModels, "QZ300 1"), engine.GetDriveModelDirectory());
            var driveModel = engine.GetDriveModelInfo();
            Assert.Equal("QZ300Param.dll", driveModel.ParameterDllName);
            Assert.Equal(new[] { "Ethernet", "RS-485", "USB", "Simulation" }, driveModel.ConnectionMethods.Select(m => m.Name));
            Assert.Equal("2320", engine.GetStatusParameterNames()["ROMENTER"]);

            // A platform without its own folder falls back to the model found in any folder.
            Assert.True(engine.Initialize(DriveModels, "QZ300", "7"));
            Assert.Equal(Path.Combine(DriveModels, "QZ300 1"), engine.GetDriveModelDirectory());

            Assert.False(engine.Initialize(DriveModels, "QZ999", "1"));
            Assert.False(engine.IsDatabaseLoaded);

            // A platform folder without the database file: opening fails instead of creating it.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "QZ300 1"));
            try
            {
                Assert.False(engine.Initialize(folder, "QZ300", "1"));
                Assert.False(File.Exists(Path.Combine(folder, "QZ300 1", "QZ300.SDF")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [SqliteFact]
        public void ActiveBlocksComeWithTheirPortsParametersAndBitParameters()
        {
            var blocks = Open().GetBlocks().ToList();
            Assert.Equal(8, blocks.Count);
            Assert.DoesNotContain(blocks, b => b.DisplayName == "CNT");
            Assert.Equal(new[] { PortType.NumericInput, PortType.LogicInput, PortType.NumericOutput, PortType.LogicOutput },
                blocks.SelectMany(b => b.Ports).Select(p => p.Type).Distinct().OrderBy(t => t).ToArray());

            var digitalInput = blocks.Single(b => b.DisplayName == "DI S1");
            Assert.Equal("#0078D7", digitalInput.HexColor);
            Assert.Equal(new[] { "H1-01", "H1-02" }, digitalInput.ParameterIds.OrderBy(p => p));
            Assert.Equal(2, digitalInput.HiddenParameterIdsAndValues["H1-02"]);
            var port = digitalInput.Ports.Single();
            Assert.Equal((PortType.LogicOutput, 257, 1), (port.Type, port.Value, port.Number));

            Assert.Equal(new Dictionary<string, int> { ["H4-01"] = 100, ["H4-04"] = 100 },
                blocks.Single(b => b.DisplayName == "AO").AnalogOutputParameterIdsAndValues);

            var comparison = blocks.Single(b => b.DisplayName == "CMP").BitParameters.Single(p => p.Name == "Q6-02 Comparison");
            Assert.Equal("Q6-02", comparison.BaseParameterName);
            Assert.Equal(new[] { 0, 1, 2 }, comparison.Selections.OrderBy(s => s.Order).Select(s => s.BitSelectionValue));
        }

        [SqliteFact]
        public void SubroutinesAreNumberedFromTheirSpecialConnections()
        {
            var subroutines = Open().GetSubroutinePorts().ToList();
            Assert.Equal(new[] { (-1001, 1), (-1003, 2) }, subroutines.Select(s => (s.Id, s.Number)));
            var first = subroutines[0];
            Assert.Equal((-2, 2561, PortType.SubroutineEnd), (first.InternalOutputPort.Id, first.InternalOutputPort.Value, first.InternalOutputPort.Type));
            Assert.Equal((-3, 2562), (first.ExternalOutputPort.Id, first.ExternalOutputPort.Value));
        }

        [SqliteFact]
        public void ConnectionParameterIdsComeInParameterOrder()
        {
            Assert.Equal(Enumerable.Range(1, 16).Select(i => $"Q1-{i:D2}"), Open().GetConnectionParameterIds());
        }

        [SqliteFact]
        public void TextsFollowTheUiCultureThenFallBackToEnglish()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                var engine = Open();
                var tab = engine.GetBlockTabs().Single(t => t.Id == 1);
                var blocks = engine.GetBlocks().ToList();

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                Assert.Equal("入出力", tab.Text);
                Assert.Equal("デジタル入力", blocks.Single(b => b.DisplayName == "DI S1").Description);
                Assert.Equal("Digital Output", blocks.Single(b => b.DisplayName == "DO M1").Description);

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("Inputs and Outputs", tab.Text);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
