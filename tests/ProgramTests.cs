/*
 * Runs Main in-process with the console redirected, and shares the Device collection so it never
 * runs alongside DeviceTests on the static port.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

namespace TfsBuildMonitor.Tests
{
    [Collection("Device")]
    public class ProgramTests
    {
        [Fact]
        public void MainWithoutUrlPrintsTheUsage()
        {
            var output = new StringWriter();
            Console.SetOut(output);

            Program.Main(new string[0]);

            Assert.StartsWith("Usage: TfsBuildMonitor <team foundation server url>", output.ToString());
        }

        [Fact]
        public void MainSendsTheCommandsAndThePolledBuildStateToTheDevice()
        {
            using var device = new ArduinoStandIn();
            using var input = new AnonymousPipeServerStream(PipeDirection.Out);
            var output = new StringWriter();
            // Standard input reads from an anonymous pipe. Disposing the writer below ends the
            // input, so Main's loop stops and Main returns after the last poll.
            Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, input.ClientSafePipeHandle)));
            Console.SetOut(output);
            var builds = BuildStatusServiceTests.WriteBuilds("Firmware; Robotics; Failed; Failed; Unknown; Anna; 30; 20");
            var main = new Thread(() => Program.Main(new[] { builds, "1" }));
            main.Start();

            using (var typed = new StreamWriter(input) { AutoFlush = true })
            {
                typed.WriteLine($"port {device.Path}");
                typed.WriteLine("poweron");
                typed.WriteLine("poweron");
                // This gives the one-second timer time to poll after power on, which sends 5 for
                // the failed build.
                Thread.Sleep(1500);
                typed.WriteLine("poweroff");
            }

            main.Join();
            var received = device.Received();
            Assert.StartsWith("2", received);
            // Exactly one 1 is expected because the second poweron must be refused, and the output
            // check below confirms the refusal.
            Assert.Single(received, command => command == '1');
            Assert.Contains('5', received);
            Assert.EndsWith("2", received);
            Assert.Contains("Power on is not enabled.", output.ToString());
        }
    }
}
