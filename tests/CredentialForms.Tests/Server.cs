using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CredentialForms.Tests
{
    // The server stand-in on a free port, with the Credential Provider settings pointing at it.
    public class Server : IDisposable
    {
        public const string Settings = @"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;
        private readonly Process process;

        public Server()
        {
            // Port 0 lets the OS pick a free port; the listener stops so the Python server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Root, "stubs", "server", "server.py")}\" {port}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Lines arrive on another thread, hence the lock; null Data marks end of output.
            process.OutputDataReceived += (sender, e) => { lock (Requests) if (e.Data != null) Requests.Add(e.Data); };
            process.BeginOutputReadLine();
            Url = $"http://127.0.0.1:{port}/";
            Registry.SetValue(Settings, "Url", Url);
            Registry.SetValue(Settings, "UIDelay", 0);
            Registry.SetValue(Settings, "NetworkRetryPeriod", 100);
            Registry.SetValue(Settings, "InstallDir", Path.GetTempPath());
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until the server accepts;
            // the constructor returns either way.
            for (int i = 0; i < 100 && !Answers(port); i++)
                Thread.Sleep(100);
        }

        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string FindRoot(string folder)
        {
            // Climbs parent folders until one holds "stubs"; trimming '/' makes each step go up.
            return Directory.Exists(Path.Combine(folder, "stubs")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        public void Dispose()
        {
            process.Kill();
        }
    }
}
