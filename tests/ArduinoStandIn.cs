using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace TfsBuildMonitor.Tests
{
    /// <summary>
    /// Runs stubs/arduino.py and collects the command characters that it reports receiving.
    /// </summary>
    public sealed class ArduinoStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _received = new StringBuilder();

        public ArduinoStandIn(params string[] readings)
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(System.IO.Path.Combine(directory.FullName, "stubs", "arduino.py")))
            {
                directory = directory.Parent;
            }

            var startInfo = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(System.IO.Path.Combine(directory.FullName, "stubs", "arduino.py"));
            readings.ToList().ForEach(startInfo.ArgumentList.Add);
            _process = Process.Start(startInfo);
            Path = _process.StandardOutput.ReadLine();
            new Thread(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    lock (_received)
                    {
                        _received.Append(line["received ".Length]);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The pseudo-terminal that stands in for the board's serial port.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The command characters received so far, after a moment for the last ones to arrive.
        /// </summary>
        public string Received()
        {
            Thread.Sleep(300);
            lock (_received)
            {
                return _received.ToString();
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
