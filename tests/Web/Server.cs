using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// The web application started as the README starts it (./run.sh start), on a test port.
    /// </summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// TEST_PORT, else 18080.
        /// </summary>
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("TEST_PORT") ?? "18080");
        public static readonly string BaseUrl = "http://localhost:" + Port;
        private readonly Process _process;

        public Server()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder to the first ancestor that holds run.sh.
            while (!System.IO.File.Exists(Path.Combine(root, "run.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // setsid puts the script in its own process group whose id is the started process's
            // id. Dispose kills that whole group, including children the script starts.
            var start = new ProcessStartInfo("setsid", "./run.sh start") { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PORT"] = Port.ToString();
            _process = Process.Start(start);
            // Output is drained and discarded, so a full pipe cannot block the script.
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            // 240 tries at 500 ms each allow up to two minutes for startup.
            for (var i = 0; i < 240; i++)
            {
                try
                {
                    // A refused connection or an error status throws WebException and counts as
                    // "not ready yet".
                    using (var response = (HttpWebResponse)WebRequest.Create(BaseUrl + "/signin.ashx").GetResponse())
                        if (response.StatusCode == HttpStatusCode.OK)
                            return;
                }
                catch (WebException)
                {
                }
                Thread.Sleep(500);
            }
            // Stops the process group before failing, so a half-started server does not keep the
            // port.
            Dispose();
            throw new InvalidOperationException("The server did not start.");
        }

        public void Dispose()
        {
            // A negative id targets the process group, and "--" keeps kill from reading it as an
            // option.
            Process.Start("kill", "-TERM -- -" + _process.Id).WaitForExit();
            _process.WaitForExit(10000);
        }
    }

    /// <summary>
    /// Every class in the "web" collection shares one server, and xUnit runs the tests of one
    /// collection one after another.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<Server>
    {
    }
}
