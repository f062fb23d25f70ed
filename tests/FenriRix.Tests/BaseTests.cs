using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Utilities;
using Xunit;

namespace FenriRix.Tests
{
    public class BaseTests
    {
        [Fact]
        public void ParameterIdsSortByTypeThenMajorThenMinorNumber()
        {
            var ids = new List<string> { "b1-1", "B1-1", "A2-1", "A1-10", "A1-9", "A10-1" };
            ids.Sort(new ParameterIdOrderComparer());
            Assert.Equal(new[] { "A1-9", "A1-10", "A2-1", "A10-1", "B1-1", "b1-1" }, ids);
        }

        [Fact]
        public void VerifyInstallerAcceptsTheFileWithItsHashAndRefusesAChangedOne()
        {
            var temp = Directories.GetAppTempDirectoryPath();
            Directory.CreateDirectory(temp);
            // The app temp folder is shared by every test run: a name of this test's own.
            var installer = $"setup-test-{Guid.NewGuid():N}.exe";
            var path = Path.Combine(temp, installer);
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            // MD5 of { 1, 2, 3 }, in BitConverter's form.
            const string hash = "52-89-DF-73-7D-F5-73-26-FC-DD-22-59-7A-FB-1F-AC";
            Assert.True(FileUtilities.VerifyInstaller(installer, hash));

            File.WriteAllBytes(path, new byte[] { 1, 2, 4 });
            Assert.False(FileUtilities.VerifyInstaller(installer, hash));
            Assert.False(FileUtilities.VerifyInstaller(installer, ""));
            Assert.False(FileUtilities.VerifyInstaller("missing.exe", hash));
            File.Delete(path);
        }

        [Fact]
        public void UsageDataKeepsItsProjectCountsThroughXml()
        {
            var project = Guid.NewGuid();
            var usage = new UsageData();
            usage.ProjectList.Add(project, 3);
            var serializer = new XmlSerializer(typeof(UsageData));
            var writer = new StringWriter();
            serializer.Serialize(writer, usage);

            var read = (UsageData)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(3, read.ProjectList[project]);
        }

        [Fact]
        public void SignedSelectValueShowsARegisterWordAsItsNegativeValue()
        {
            var select = new SelectValue { Value = 65535, Text = "Reverse", ValueDisplayType = ValueDisplayType.SignedInteger };
            Assert.Equal("-1", select.ShortValue);
            Assert.Equal("-1: Reverse", select.LongValue);
        }
    }
}
