/*
 * Polls a build server on a timer and drives a serial device from the results and from commands
 * typed on standard input. Main creates one BuildStatusService for the URL argument and one
 * UsbSerialDataService. A thread-pool timer calls Poll while the main thread hands each trimmed
 * line to RunCommand. Both paths lock the same service object, so the device never sees a poll and
 * a command at once.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace TfsBuildMonitor
{
    /// <summary>
    /// Console start of the build monitor: polls the build server, shows the state on the device
    /// and carries out the commands typed on standard input, one a line.
    /// </summary>
    public static class Program
    {
        #region Consts

        private const string Usage = "Usage: TfsBuildMonitor <team foundation server url> [poll seconds]";
        private const string Commands = "Commands: ports, port NAME, poweron, poweroff, strobe, demo, inprogress, succeeded, failed, reset, quit";

        #endregion

        #region Main

        /// <summary>
        /// Polls at start and then every poll seconds (60 when not given), and reads commands until
        /// quit or the end of input.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return;
            }

            // The second argument is parsed with the invariant culture, and a value that is not a
            // whole number throws. Without it the period is 60 seconds.
            var pollSeconds = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 60;
            var buildStatusService = new BuildStatusService(args[0]);
            var usbSerialDataService = new UsbSerialDataService();

            // The poll and the commands share the one service, whose port is static.
            var timer = new Timer(_ =>
            {
                // The zero due time starts the first poll at once, and this lock also keeps a slow
                // poll from overlapping the next tick.
                lock (usbSerialDataService)
                {
                    Poll(buildStatusService, usbSerialDataService);
                }
            }, null, TimeSpan.Zero, TimeSpan.FromSeconds(pollSeconds));

            string line;
            // The loop stops at end of input or on quit with any surrounding spaces, and empty
            // lines still reach RunCommand.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                lock (usbSerialDataService)
                {
                    RunCommand(line.Trim(), usbSerialDataService);
                }
            }

            // Dispose signals the handle once queued callbacks have finished, so waiting on it
            // keeps a poll from running on after Main returns.
            using (var pollsDone = new ManualResetEvent(false))
            {
                timer.Dispose(pollsDone);
                pollsDone.WaitOne();
            }
        }

        #endregion

        #region Helpers

        private static void Poll(BuildStatusService buildStatusService, UsbSerialDataService usbSerialDataService)
        {
            buildStatusService.GetBuildStatus();

            // Nothing is sent to the device for a poll whose read failed.
            if (buildStatusService.BuildSpecsModel == null)
            {
                Console.WriteLine("The build server could not be read.");
                return;
            }

            // The model must be set first, because SetStateInElectronicDevice sends the LED mode
            // chosen from the model's flags.
            usbSerialDataService.SetBuildSpecsModel(buildStatusService.BuildSpecsModel);
            usbSerialDataService.SetStateInElectronicDevice();

            foreach (var buildSpecs in buildStatusService.BuildSpecsModel.BuildSpecsList)
            {
                Console.WriteLine($"{buildSpecs.BuildDefinitionName} ({buildSpecs.TeamProject}): {buildSpecs.BuildStatus}, requested by {buildSpecs.RequestedBy}, started {buildSpecs.BuildStartTime}");
            }

            var model = buildStatusService.BuildSpecsModel;
            Console.WriteLine($"Failed: {model.IsBuildFailed}, in progress: {model.IsBuildInProgress}, succeeded: {model.IsBuildSucceeded}");
            Console.WriteLine($"Temperature: {usbSerialDataService.AverageTemperature}, humidity: {usbSerialDataService.AverageHumidity}");
        }

        private static void RunCommand(string line, UsbSerialDataService usbSerialDataService)
        {
            var buttons = usbSerialDataService.ButtonResponse;
            // The line splits into at most two parts, so a port name keeps its spaces. "port"
            // alone passes an empty name, which the device tests expect to power off and close the
            // port.
            var words = line.Split(' ', 2);

            // Matching is case-sensitive, and an unknown word prints the command list.
            switch (words[0])
            {
                case "ports":
                    var serialPortNames = SerialPort.GetPortNames().Select(name => new SerialPortName { Name = name, Value = name });
                    Console.WriteLine("Ports: " + string.Join(", ", serialPortNames.Select(serialPortName => serialPortName.Name)));
                    break;
                case "port":
                    usbSerialDataService.SerialComPortChanged(words.Length > 1 ? words[1].Trim() : string.Empty);
                    break;
                case "poweron":
                    // Only the power and LED commands check button flags; the build-state and
                    // reset commands are sent regardless.
                    RunIfEnabled(buttons.ButtonPowerOn, "Power on", usbSerialDataService.SetPowerOn);
                    break;
                case "poweroff":
                    RunIfEnabled(buttons.ButtonPowerOff, "Power off", usbSerialDataService.SetPowerOff);
                    break;
                case "strobe":
                    RunIfEnabled(buttons.ButtonLedStrobeMode, "LED strobe", usbSerialDataService.SetLedStrobeMode);
                    break;
                case "demo":
                    RunIfEnabled(buttons.ButtonLedDemoMode, "LED demo", usbSerialDataService.SetLedStrobeDemoMode);
                    break;
                case "inprogress":
                    usbSerialDataService.SetBuildProgressStateInElectronicDevice();
                    break;
                case "succeeded":
                    usbSerialDataService.SetBuildSucceededStateInElectronicDevice();
                    break;
                case "failed":
                    usbSerialDataService.SetBuildFailedStateInElectronicDevice();
                    break;
                case "reset":
                    usbSerialDataService.ResetHarwareDevice();
                    break;
                default:
                    Console.WriteLine(Commands);
                    break;
            }

            // The status line is printed after every command, unknown ones included.
            Console.WriteLine($"Enabled: power on {buttons.ButtonPowerOn}, power off {buttons.ButtonPowerOff}, LED strobe {buttons.ButtonLedStrobeMode}, LED demo {buttons.ButtonLedDemoMode}; port open: {usbSerialDataService.SerialComPortIsOpen()}");
        }

        /// <summary>
        /// When the flag is off it prints a refusal instead, e.g. for a second poweron once the
        /// first has cleared the power-on flag.
        /// </summary>
        private static void RunIfEnabled(bool buttonEnabled, string buttonName, Action command)
        {
            if (buttonEnabled)
            {
                command();
            }
            else
            {
                Console.WriteLine(buttonName + " is not enabled.");
            }
        }

        #endregion
    }
}
