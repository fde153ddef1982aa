using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>Starts stubs/sensor_standin.py on its own link and records what it received.</summary>
    internal sealed class SensorStandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public string Port { get; }

        public SensorStandIn(string port, string options = "")
        {
            Port = port;
            string script = Path.Combine(RepositoryRoot(), "stubs", "sensor_standin.py");
            // -u keeps the script's output unbuffered, so lines arrive as soon as they are
            // printed.
            process = Process.Start(new ProcessStartInfo("python3", $"-u {script} --link {port} {options}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // A null line marks the end of the output and is skipped. The lock keeps this apart
            // from the reads in Received.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Wait.Until(() => File.Exists(port), TimeSpan.FromSeconds(10));
        }

        public bool Received(string request)
        {
            // Waits up to two seconds and returns false instead of throwing when the line never
            // appears.
            return Wait.Until(() => { lock (lines) return lines.Contains("<- " + request); }, TimeSpan.FromSeconds(2), false);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(Port);
        }

        private static string RepositoryRoot()
        {
            // Walks up from the test binaries' folder to the first one that holds a stubs folder.
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }

    internal static class Wait
    {
        public static bool Until(Func<bool> condition, TimeSpan timeout, bool throwOnTimeout = true)
        {
            DateTime end = DateTime.Now + timeout;
            // The condition is polled every 100 ms and checked before the deadline, so one that
            // turns true right at the end still counts.
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return throwOnTimeout ? throw new TimeoutException() : false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
