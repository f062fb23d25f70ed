using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FenriRix.Base;
using FenriRix.Base.Serialize;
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
        public void DownloadAndSpecialParametersSurviveAnXmlRoundTrip()
        {
            var parameters = new DownloadParameters
            {
                Timestamp = "2026-12-14 10:00",
                RelatedParameters = new List<SerialParameter> { new SerialParameter { Address = "A1-02", Register = 0x102, Value = 7 } },
                ConnectionParameters = new List<SerialParameter> { new SerialParameter { Address = "Q1-01", Register = 0x2001, Value = 65535 } }
            };
            var loaded = RoundTrip(parameters);
            Assert.Equal("2026-12-14 10:00", loaded.Timestamp);
            Assert.Equal(("A1-02", 0x102, (ushort)7), loaded.RelatedParameters.Select(p => (p.Address, p.Register, p.Value)).Single());
            Assert.Equal(65535, loaded.ConnectionParameters.Single().Value);

            var special = new ProjectSpecialParameters { ProductCode = new SerialSpecialParameter { Address = "U1-14", Register = 0x4D, Value = "1234" } };
            var loadedSpecial = RoundTrip(special);
            Assert.Equal("1234", loadedSpecial.ProductCode.Value);
            Assert.Equal(0x4D, loadedSpecial.ProductCode.Register);
            Assert.Null(loadedSpecial.DwezEnable);
        }

        [Fact]
        public void VerifyInstallerAcceptsTheFileWithItsHashAndRefusesAChangedOne()
        {
            var temp = Directories.GetAppTempDirectoryPath();
            Directory.CreateDirectory(temp);
            var path = Path.Combine(temp, "setup-test.exe");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            // MD5 of { 1, 2, 3 }, in BitConverter's form.
            const string hash = "52-89-DF-73-7D-F5-73-26-FC-DD-22-59-7A-FB-1F-AC";
            Assert.True(FileUtilities.VerifyInstaller("setup-test.exe", hash));

            File.WriteAllBytes(path, new byte[] { 1, 2, 4 });
            Assert.False(FileUtilities.VerifyInstaller("setup-test.exe", hash));
            Assert.False(FileUtilities.VerifyInstaller("setup-test.exe", ""));
            Assert.False(FileUtilities.VerifyInstaller("missing.exe", hash));
            File.Delete(path);
        }

        private static T RoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, value);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
