using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Utilities;
using Update.Engine;
using Xunit;

namespace FenriRix.Tests
{
    /// <summary>
    /// The update job through UpdateEngine against stubs/UpdateServer on a free loopback port. The
    /// engine sends the entry assembly's version, so the served version is set relative to it.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        // Downloads land in the machine's app temp folder, which other test runs share: a name of this test's own.
        private readonly string _Installer = $"FenriRixSetup-{Guid.NewGuid():N}.exe";
        private static readonly Version Current = Assembly.GetEntryAssembly().GetName().Version;

        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "UpdateServer-" + Guid.NewGuid());
        private readonly UpdateServer.UpdateServer _Server;
        private readonly IUpdateEngine _Engine = new UpdateEngine();

        public UpdateTests()
        {
            Directory.CreateDirectory(_Folder);
            var installer = new byte[8 << 20];
            new Random(1).NextBytes(installer);
            File.WriteAllBytes(Path.Combine(_Folder, _Installer), installer);
            _Server = new UpdateServer.UpdateServer(FreePort(), _Folder);
            _Server.Start();
            _Engine.Initialize(_Server.Address);
        }

        public void Dispose()
        {
            _Server.Dispose();
            Directory.Delete(_Folder, true);
            File.Delete(Path.Combine(Directories.GetAppTempDirectoryPath(), _Installer));
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private Task<IUpdateMetadata> Check(IUpdateEngine engine, Version served)
        {
            File.WriteAllText(Path.Combine(_Folder, UpdateServer.UpdateServer.VERSION_FILE), served.ToString());
            return engine.GetUpdateMetadata("1234", new UsageData { ApplicationGuid = Guid.NewGuid() }, false, CultureInfo.InvariantCulture);
        }

        [Fact]
        public async Task AnOlderVersionLearnsOfTheUpdateAndDownloadsAnInstallerThatVerifies()
        {
            var newer = new Version(Current.Major + 1, 0, 0, 0);
            var metadata = await Check(_Engine, newer);
            Assert.True(metadata.IsUpdateAvailable);
            Assert.Equal(newer.ToString(), metadata.LatestVersion);
            Assert.Equal(_Installer, metadata.FileName);

            byte[] hash = await _Engine.DownloadUpdate(false);
            Assert.NotNull(hash);
            Assert.True(FileUtilities.VerifyInstaller(metadata.FileName, BitConverter.ToString(hash)));
        }

        [Fact]
        public async Task TheCurrentVersionHearsThereIsNoUpdate()
        {
            var metadata = await Check(_Engine, Current);
            Assert.False(metadata.IsUpdateAvailable);
            // The popup counts metadata without a file name as a failed check.
            Assert.Equal(_Installer, metadata.FileName);
        }

        [Fact]
        public async Task ACancelledDownloadReturnsNull()
        {
            await Check(_Engine, new Version(Current.Major + 1, 0));
            bool cancelled = false;
            _Engine.DownloadProgressUpdated += (s, e) =>
            {
                if (!cancelled)
                {
                    cancelled = true;
                    _Engine.CancelDownload();
                }
            };
            Assert.Null(await _Engine.DownloadUpdate(false));
            Assert.True(_Engine.WasCancelled);
        }

        [Fact]
        public async Task AServerThatIsDownIsAFailedCheck()
        {
            var engine = new UpdateEngine();
            engine.Initialize($"http://127.0.0.1:{FreePort()}/api/update/");
            bool completed = false;
            engine.DownloadComplete += (s, e) => completed = true;
            Assert.Null(await Check(engine, Current));
            Assert.True(completed);
        }
    }
}
