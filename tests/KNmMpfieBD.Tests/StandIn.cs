using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmMpfieBD.Tests
{
    // Runs the stand-in Kactus server (stubs/KactusServer) under Mono on a loopback port.
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Five levels above the test output folder is the repository root, where the server's
        /// build is expected.
        /// </summary>
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/KactusServer/bin/Debug/net48/KactusServer.exe"));

        readonly Process process;

        public StandIn(int port, params string[] users)
        {
            Port = port;
            // Standard input stays redirected and open, because the server runs until its input
            // ends.
            var start = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Exe);
            start.ArgumentList.Add(port.ToString());
            foreach (var user in users)
                start.ArgumentList.Add(user);
            process = Process.Start(start);
            // The server prints this line only after its host has opened.
            var line = process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
                throw new InvalidOperationException("the stand-in server did not start: " + line);
            process.StandardOutput.ReadToEndAsync(); // keeps Mono's logging from filling the pipe
        }

        public int Port { get; }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is released again before it
            // is returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Process.GetProcessById(process.Id).Kill();
            process.WaitForExit();
        }
    }
}
