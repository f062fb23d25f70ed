using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Serialize;
using FenriRix.CustomControls;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using FenriRix.Utilities.LegacyFileFormat;
using RenvarelLib.Threading;
using Xunit;

namespace FenriRix.Tests
{
    /// <summary>
    /// The program's own file, licence and popup code, run without any WPF control.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "FenriRixProgramTests_" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void ASavedProjectLoadsBackWithItsInfoPagesEepromAndParameters()
        {
            string file = Path.Combine(_Folder, "Conveyor" + FileManager.FILE_EXTENSION);
            var info = new ProjectInfo { Name = "Conveyor", DriveModel = "QZ300", SelectedPlatform = "1", Properties = new ProjectProperties { Author = "Ann", ScanTime = 2, UserID = "01234567" } };
            var pages = new List<PageBase>
            {
                new Page("<Diagram><Shape Id=\"1\" /></Diagram>", 1, 1, "Main"),
                new SubroutinePage("<Diagram><Shape Id=\"2\" /></Diagram>", 1, 2, "Sub 1", 7, PortType.OutputBool)
            };
            var diagrams = pages.ToDictionary(p => p.ID, p => p.SerializedDiagram);
            var parameters = new DownloadParameters { Timestamp = "stamp", RelatedParameters = new List<SerialParameter> { new SerialParameter { Address = "A1-02", Register = 0x102, Value = 7 } } };

            Assert.True(FileManager.Save(file, info, pages, diagrams, new byte[] { 1, 2, 3 }, parameters));
            Assert.DoesNotContain("Conveyor", Encoding.Unicode.GetString(File.ReadAllBytes(file)));

            var loaded = FileManager.Load(file);
            Assert.Equal(("Conveyor", "QZ300", "1", _Folder), (loaded.ProjectInfo.Name, loaded.ProjectInfo.DriveModel, loaded.ProjectInfo.SelectedPlatform, loaded.ProjectInfo.Directory));
            Assert.Equal(("Ann", 2, "01234567"), (loaded.ProjectInfo.Properties.Author, loaded.ProjectInfo.Properties.ScanTime, loaded.ProjectInfo.Properties.UserID));
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.EepromData);
            Assert.Equal((ushort)7, loaded.DownloadParameters.RelatedParameters.Single().Value);

            var main = Assert.IsType<Page>(loaded.Pages.Single(p => p is Page));
            Assert.Equal((1, 1, "Main"), (main.Number, main.ID, main.Name));
            Assert.Contains("Id=\"1\"", main.SerializedDiagram);
            var sub = Assert.IsType<SubroutinePage>(loaded.Pages.Single(p => p is SubroutinePage));
            Assert.Equal((2, "Sub 1", 7, PortType.OutputBool), (sub.ID, sub.Name, sub.SubroutineId, sub.OutputType));
        }

        [Fact]
        public void ALegacyProjectIsImportedWithItsPropertiesPagesSubroutinesAndParameters()
        {
            string file = Path.Combine(_Folder, "Old" + LegacyFileManager.LEGACY_FILE_EXTENSION);
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                void Text(string s)
                {
                    writer.Write((byte)s.Length);
                    writer.Write(Encoding.ASCII.GetBytes(s));
                }

                // version
                writer.Write(2);
                // user, drive type, software id
                Text("01234567");
                Text("QZ300");
                writer.Write(42);
                // size of the properties
                writer.Write(0);
                Text("Ann");
                Text("Acme");
                Text("Press");
                Text("Lift");
                Text("note");
                // timestamp, ids, versions
                for (int i = 0; i < 5; i++)
                    writer.Write(i);
                // blocks used
                writer.Write((ushort)1);
                writer.Write(30);
                // pages
                writer.Write(2);
                Text("Start");
                Text("Stop");
                // one subroutine on the 16-bit block
                writer.Write(1);
                Text("Scale");
                writer.Write(6);
                writer.Write((ushort)0);
                writer.Write(0);
                writer.Write(0);
                // no connections
                writer.Write(0);
                writer.Write(1);
                writer.Write(0);
            }
            File.WriteAllLines(Path.Combine(_Folder, "Old" + LegacyFileManager.LEGACY_PARM_FILE_EXTENSION), new[] { "A1-02,7", "", "b5-01,x", "C1-01,300" });

            Assert.True(LegacyFileManager.IsLegacyFile(file));
            var parameters = new Dictionary<string, int>();
            var project = LegacyFileManager.Load(file, parameters);

            Assert.Equal(("Old", "QZ300", _Folder), (project.ProjectInfo.Name, project.ProjectInfo.DriveModel, project.ProjectInfo.Directory));
            var properties = project.ProjectInfo.Properties;
            Assert.Equal(("Ann", "Acme", "Press", "Lift", "note", 42, "01234567"),
                (properties.Author, properties.Company, properties.Machine, properties.Function, properties.Comments, properties.SoftwareId, properties.UserID));
            Assert.Equal(new[] { "Start", "Stop" }, project.Pages.OfType<Page>().Select(p => p.Name));
            var sub = Assert.IsType<SubroutinePage>(project.Pages.Last());
            Assert.Equal(("Scale", PortType.CNV_16bit), (sub.Name, sub.OutputType));
            Assert.Equal(new Dictionary<string, int> { { "A1-02", 7 }, { "C1-01", 300 } }, parameters);
        }

        [Fact]
        public void ASubroutineImportDropsTheBlocksItDoesNotKnowWithTheirLinksOnly()
        {
            // As the diagram serializes a page: a link names its shapes by their diagram ids, its ports by port ids.
            string Shape(string id, int blockId) => $"<BlockShape Id=\"{id}\" BlockId=\"{blockId}\" />";
            string Link(string source, string target, int sourcePortId) => $"<BlockConnection Source=\"{source}\" Target=\"{target}\" SourcePortId=\"{sourcePortId}\" TargetPortId=\"2\" />";
            string diagram = "<RadDiagram><Shapes>" + Shape("ton", 6) + Shape("do", 2) + Shape("cnt", 9) + Shape("unknown", 42) + "</Shapes><Connections>"
                + Link("ton", "do", 9) + Link("cnt", "do", 16) + Link("unknown", "ton", 99) + "</Connections></RadDiagram>";

            var kept = XDocument.Parse(FileManager.RemoveMissingBlocks(diagram, new[] { 9, 42 }));

            Assert.Equal(new[] { "6", "2" }, kept.Descendants(FileManager.BLOCK_SHAPE_ELEMENT).Select(s => s.Attribute(FileManager.BLOCK_ID_ELEMENT).Value));
            Assert.Equal(new[] { "9" }, kept.Descendants(FileManager.BLOCK_CONNECTION_ELEMENT).Select(c => c.Attribute(FileManager.SOURCE_PORT_ID_ELEMENT).Value));
        }

        [Theory]
        [InlineData("12345678", "1")]
        [InlineData("12345678", "not a number")]
        [InlineData("123456", "1")]
        public void AUserIdThatFailsTheLicenceCheckIsRefused(string userId, string password)
        {
            Assert.False(StaticMethods.ValidateUserIdAndPassword(userId, password));
        }

        [Fact]
        public void UserIdsNotStartingWithOneAreNotPro()
        {
            var users = new UserData { PrimaryUser = "01234567" };
            Assert.False(users.IsProUser);
            Assert.False(StaticMethods.IsAnyUserPro(users));
            Assert.False(StaticMethods.IsProUser("1234567"));
        }

        [Fact]
        public void TheSubroutinePopupKeepsAnEmptyNameAsAnErrorUntilAValidNameIsTyped()
        {
            var popup = new ImportExportSubroutineViewModel();

            popup.FileName = "";
            Assert.True(popup.HasValidationErrors);

            popup.FileName = "Scale";
            Assert.False(popup.HasValidationErrors);
        }

        [Fact]
        public void TheExportPopupsOpenForAProjectWithoutANameWithSaveDisabled()
        {
            var excelPopup = new ExcelExportPopupViewModel();
            var exportPopup = new ExportPopupViewModel();

            excelPopup.Initialize();
            exportPopup.Initialize();

            Assert.False(excelPopup.SaveIsEnabled);
            Assert.False(exportPopup.SaveIsEnabled);
        }

        [Fact]
        public void ParameterNamesDifferingOnlyInCaseAreOneParameterInAHashedSet()
        {
            var parameters = new[] { new RegularParameter { Name = "A1-02" }, new RegularParameter { Name = "a1-02" } };

            Assert.Single(parameters.Distinct(new ParameterEqualityComparer()));
        }

        [Fact]
        public void ARegularParameterShowsAndTakesItsValueByItsDisplayType()
        {
            var signed = new RegularParameter { ValueDisplayType = ValueDisplayType.SignedInteger, CurrentValue = 65535 };
            Assert.Equal("-1", signed.DisplayValue);

            var hex = new RegularParameter { ValueDisplayType = ValueDisplayType.HexLiteral };
            hex.DisplayValue = "1G";
            Assert.False(hex.IsInputValid);

            var choice = new SelectValue { Value = 10 };
            var scaled = new RegularParameter { ValueDisplayType = ValueDisplayType.DecimalPoint, DecimalPlace = 1, SelectValues = new List<SelectValue> { choice } };
            scaled.SelectedValue = choice;
            Assert.Equal(10, scaled.CurrentValue);
            hex.SelectValues = new List<SelectValue> { choice };
            hex.SelectedValue = choice;
            Assert.Equal(10, hex.CurrentValue);
        }

        [Fact]
        public void ATemplateBlockKeepsItsSimulatedValueAndUseOnceText()
        {
            var block = new TemplateBlock(new List<IPort>());

            block.SimulatedValue = 0.29;
            Assert.Equal(0.29, block.SimulatedValue);
            block.SimulatedValue = -12.349;
            Assert.Equal(-12.34, block.SimulatedValue);

            block.UseOnceString = CultureManager.GetLocalizedString("GeneralText_Yes");
            Assert.True(block.UseOnce);
            Assert.Equal(CultureManager.GetLocalizedString("GeneralText_Yes"), block.UseOnceString);
        }

        [Fact]
        public void AnAnalogOutputBlockShowsItsBitParameters()
        {
            var bit = new BitParameter(new BitInfo());
            var block = new TemplateBlock(new List<IPort>())
            {
                AnalogOutputParameterIdsAndValues = new Dictionary<string, int> { { "H4-01", 100 } },
                AnalogOutputSelectValues = new SynchronizedObservableCollection<AnalogOutputSelectValue> { new AnalogOutputSelectValue(CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"), 1) },
                AnalogOutputParameterRelationships = new List<AnalogOutputParameterRelationshipInfo>(),
                Parameters = new SynchronizedObservableCollection<UIHelperClasses.Parameter> { new RegularParameter { Name = "H4-01", IsAnalogOutputParameter = true }, bit }
            };

            Assert.Equal(new UIHelperClasses.Parameter[] { bit }, block.DisplayParameters);
        }

        private class BitInfo : IBitParameter
        {
            public int Id => 1;

            public string BaseParameterName => "H4-02";

            public string Name => "H4-02 Inversion";

            public string BitMask => "0001";

            public string Description => "Inversion";

            public IEnumerable<IBitParameterSelection> Selections => new IBitParameterSelection[0];
        }
    }
}
