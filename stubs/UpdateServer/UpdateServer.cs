// Stand-in for the maker's update web service, which can't be had. A small HTTP server bound to
// 127.0.0.1 that serves FenriRix.Web.Common's routes (UpdateRoutes) from a folder holding one
// installer file and version.txt with that installer's version (changelog.txt, if present, is sent
// as the change log). It checks no key. The folder is read again on every request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Newtonsoft.Json;

using FenriRix.Web.Common;

namespace UpdateServer
{
    public class UpdateServer : IDisposable
    {
        public const string VERSION_FILE   = "version.txt";
        public const string CHANGELOG_FILE = "changelog.txt";
        private const string FILES_ROUTE   = "files/";

        private readonly HttpListener _Listener = new HttpListener();
        private readonly string       _Folder;
        private readonly string       _Root;

        public UpdateServer(int port, string folder)
        {
            _Folder = Path.GetFullPath(folder);
            _Root   = $"http://127.0.0.1:{port}/";
            _Listener.Prefixes.Add(_Root);
        }

        /// <summary>
        /// The value for the program's WebServerAddress setting.
        /// </summary>
        public string Address => $"{_Root}{UpdateRoutes.ROUTE_PREFIX}/";

        public void Start()
        {
            _Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private void Listen()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request  = context.Request;
            var response = context.Response;
            try
            {
                string path      = request.Url.AbsolutePath.TrimStart('/');
                string installer = Directory.GetFiles(_Folder).Single(f => Path.GetFileName(f) != VERSION_FILE && Path.GetFileName(f) != CHANGELOG_FILE);
                string fileName  = Path.GetFileName(installer);
                string prefix    = UpdateRoutes.ROUTE_PREFIX + "/";

                if (request.HttpMethod == "GET" && Uri.UnescapeDataString(path) == FILES_ROUTE + fileName)
                {
                    response.ContentLength64 = new FileInfo(installer).Length;
                    using (var file = File.OpenRead(installer))
                    {
                        file.CopyTo(response.OutputStream);
                    }
                    return;
                }

                string[] route  = request.HttpMethod == "POST" && path.StartsWith(prefix) ? path.Substring(prefix.Length).Split('/') : new string[] { null };
                object   answer = null;
                switch (route[0])
                {
                    case UpdateRoutes.CHECK_FOR_UPDATE:
                        string body;
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        {
                            body = reader.ReadToEnd();
                        }
                        var updateRequest = JsonConvert.DeserializeObject<UpdateRequest>(body);
                        var latest        = Version.Parse(File.ReadAllText(Path.Combine(_Folder, VERSION_FILE)).Trim());
                        var changeLogPath = Path.Combine(_Folder, CHANGELOG_FILE);
                        answer = new UpdateInformation(Version.Parse(updateRequest.CurrentVersion) < latest, latest.ToString(), File.Exists(changeLogPath) ? File.ReadAllText(changeLogPath) : null);
                        break;
                    case UpdateRoutes.GET_DOWNLOAD_INFORMATION when route.Length == 3:
                        answer = new DownloadInformation(fileName, _Root + FILES_ROUTE + Uri.EscapeDataString(fileName));
                        break;
                    case UpdateRoutes.VERIFY_DOWNLOAD:
                        using (var md5 = MD5.Create())
                        using (var file = File.OpenRead(installer))
                        {
                            answer = md5.ComputeHash(file);
                        }
                        break;
                    default:
                        response.StatusCode = 404;
                        return;
                }

                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.ContentType     = "application/json";
                response.ContentLength64 = json.Length;
                response.OutputStream.Write(json, 0, json.Length);
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err);
                try { response.StatusCode = 500; } catch (InvalidOperationException) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// UpdateServer.exe PORT FOLDER
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2 || ! int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: UpdateServer.exe PORT FOLDER   (FOLDER holds the installer and version.txt)");
                return 1;
            }

            using (var server = new UpdateServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine($"Serving {Path.GetFullPath(args[1])}; set WebServerAddress to {server.Address}");
                Console.WriteLine("Press Enter to stop.");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite); // no console input: run until killed
                }
            }
            return 0;
        }
    }
}
