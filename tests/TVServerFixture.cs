/*
 * Finds a free loopback port, starts the built TVServer under dotnet on it, polls until it
 * answers, then sets TVMAZE_URL and TVDB_URL to its address. Dispose kills the process with its
 * child processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace TVAPI.Tests
{
    /// <summary>
    /// Starts the stand-in for the two web services on a free loopback port, with two episodes a
    /// TVDB page, and points TVAPI at it before API is first used.
    /// </summary>
    public sealed class TVServerFixture : IDisposable
    {
        private readonly Process server;

        public TVServerFixture()
        {
            // Port 0 lets the system choose a free port; the listener stops so the server can bind
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "TVServer.dll"), "--urls", url, "--PageSize", "2", "--Logging:LogLevel:Default", "Warning" })
                start.ArgumentList.Add(arg);
            this.server = Process.Start(start);

            using (var client = new HttpClient())
                for (var tries = 0; ; tries++)
                {
                    try
                    {
                        // Any HTTP answer, even 404, ends the wait. A refused connection, wrapped
                        // by Wait in an AggregateException, retries every 200 ms up to 100 times,
                        // about 20 seconds, after which the exception escapes.
                        client.GetAsync(url).Wait();
                        break;
                    }
                    catch (AggregateException) when (tries < 100)
                    {
                        Thread.Sleep(200);
                    }
                }

            Environment.SetEnvironmentVariable("TVMAZE_URL", url);
            Environment.SetEnvironmentVariable("TVDB_URL", url);
        }

        public void Dispose()
        {
            this.server.Kill(true);
            this.server.Dispose();
        }
    }
}
