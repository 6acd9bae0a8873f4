/*
 * Launches the server built under stubs/Server once for a test class and shares its address. The
 * constructor finds the solution folder, picks the newest Server.dll, reserves a free loopback
 * port and starts the process with dotnet. It then polls until the server answers and sets
 * CYRITOR_API_URL and CYRITOR_SYNC_URL through PointAt. Dispose kills the process. Because these
 * environment variables are process-wide, the assembly turns off parallel test runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyritor.Tests
{
    /// <summary>
    /// Starts the server stand-in (stubs/Server) on 127.0.0.1 and a free port and points the
    /// client's Setting at it through CYRITOR_API_URL / CYRITOR_SYNC_URL.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly Process m_server;

        public string BaseUrl { get; }

        public ServerFixture()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder until a directory holds Cyritor.sln; if none
            // does, root becomes null and the loop throws.
            while (!File.Exists(Path.Combine(root.FullName, "Cyritor.sln")))
            {
                root = root.Parent;
            }
            // Several build outputs may exist, so the most recently written Server.dll is used;
            // First throws if there is none.
            var dll = Directory.GetFiles(Path.Combine(root.FullName, "stubs", "Server", "bin"), "Server.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            // Port 0 lets the system choose a free port, which is released again so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/";
            m_server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {BaseUrl}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(dll),
            });
            // Standard output is redirected and read away so that a full pipe cannot block the
            // server.
            m_server.OutputDataReceived += (s, e) => { };
            m_server.BeginOutputReadLine();

            using (var client = new HttpClient())
            {
                // Any HTTP response, whatever its status, means the server is up. A failed
                // connection surfaces as AggregateException from .Result and is retried every 200
                // ms, at most 150 times (about 30 s); after that the exception escapes and the
                // fixture fails.
                for (var i = 0; ; i++)
                {
                    try
                    {
                        client.GetAsync(BaseUrl + "api/project").Result.Dispose();
                        break;
                    }
                    catch (AggregateException) when (i < 150)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            PointAt(BaseUrl);
        }

        /// <summary>
        /// The API address gets 'api/' with a trailing slash and the sync address gets 'sync'
        /// without one. ServiceTests also call this to restore or redirect the client.
        /// </summary>
        public static void PointAt(string baseUrl)
        {
            Environment.SetEnvironmentVariable("CYRITOR_API_URL", baseUrl + "api/");
            Environment.SetEnvironmentVariable("CYRITOR_SYNC_URL", baseUrl + "sync");
        }

        public void Dispose()
        {
            m_server.Kill();
            m_server.Dispose();
        }
    }
}
