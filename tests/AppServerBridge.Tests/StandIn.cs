using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Runs the stand-in server of stubs/AppServer with mono on a free port of 127.0.0.1, with the
    /// user "tester", until disposed.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly object[] Login = { "tester", "pw" };
        public readonly int Port = FreePort();
        Process process;

        public StandIn()
        {
            Start();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Start()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AppServerBridge.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            string server = Path.Combine(root, "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", server + " " + Port + " " + Login[0] + ":" + Login[1])
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("Listening", process.StandardOutput.ReadLine());
            _ = process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        /// <summary>Drops every connection: the server stops and starts again on the same port.</summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>A client that has called Set_Appserver for this server and logged in.</summary>
        public AppServerClient Client()
        {
            AppServerClient client = new AppServerClient();
            client.Set_Appserver("127.0.0.1", Port.ToString());
            Assert.Equal(0, client.ProgramLogin(Login, out _, out _));
            return client;
        }
    }
}
