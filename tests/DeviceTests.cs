/*
 * Drives UsbSerialDataService against the ArduinoStandIn process over its pseudo-terminal and
 * compares the command characters the device receives. The expected strings give the codes: 1
 * power on, 2 power off (also sent when the port changes), 3 in progress, 4 succeeded, 5 failed, 6
 * strobe, 7 demo and 8 reset. xUnit builds a new instance, with its own device process, for each
 * test and disposes it afterwards.
 */
using System;
using System.Threading;
using Xunit;

namespace TfsBuildMonitor.Tests
{
    /// <summary>
    /// The serial port is static, shared by every UsbSerialDataService: these tests run one at a
    /// time, each against its own device stand-in.
    /// </summary>
    [Collection("Device")]
    public sealed class DeviceTests : IDisposable
    {
        /// <summary>
        /// The two readings average to 22 and 42, the values the averaging test expects.
        /// </summary>
        private readonly ArduinoStandIn _device = new ArduinoStandIn("21.5:40", "22.5:44");
        private readonly UsbSerialDataService _service = new UsbSerialDataService();

        public void Dispose()
        {
            // The static port is closed before the process is killed, so it does not carry over to
            // the next test's device.
            _service.CloseSerialComPort();
            _device.Dispose();
        }

        /// <summary>
        /// In progress outranks failed, as the second row shows, and the leading 2 comes from the
        /// port change.
        /// </summary>
        [Theory]
        [InlineData(true, false, false, "3")]
        [InlineData(true, true, false, "3")]
        [InlineData(false, true, false, "5")]
        [InlineData(false, false, true, "4")]
        public void SetStateInElectronicDeviceSendsTheLedModeOfTheBuilds(bool inProgress, bool failed, bool succeeded, string ledMode)
        {
            _service.SerialComPortChanged(_device.Path);
            _service.SetBuildSpecsModel(new BuildSpecsModel { IsBuildInProgress = inProgress, IsBuildFailed = failed, IsBuildSucceeded = succeeded });

            _service.SetStateInElectronicDevice();

            Assert.Equal("2" + ledMode, _device.Received());
        }

        [Fact]
        public void SetStateInElectronicDeviceAveragesTheReadingsOfTheDevice()
        {
            _service.SerialComPortChanged(_device.Path);
            // This gives the device time to send its readings before they are averaged.
            Thread.Sleep(2500);

            _service.SetStateInElectronicDevice();

            Assert.Equal(22m, _service.AverageTemperature);
            Assert.Equal(42m, _service.AverageHumidity);
        }

        [Fact]
        public void PutSerialDataInArraySkipsWhatIsNoReadingAndKeepsThePreviousAverages()
        {
            // T21.5 and T22.5 average to 22, and H40 gives 40. X9, Tabc and the empty H carry no
            // reading, and the second line, which has none, leaves both averages as they were.
            _service.PutSerialDataInArray("T21.5,H40,X9,Tabc,H,T22.5,");
            _service.PutSerialDataInArray("garbage,");

            Assert.Equal(22m, _service.AverageTemperature);
            Assert.Equal(40m, _service.AverageHumidity);
        }

        [Fact]
        public void SerialComPortChangedPowersTheDeviceOffAndEnablesOnlyPowerOn()
        {
            _service.SerialComPortChanged(_device.Path);
            AssertOnlyPowerOnEnabled();
            _service.SetPowerOn();

            _service.SerialComPortChanged(string.Empty);

            // The device receives 2 from opening the port, 1 from power on and 2 again when the
            // port is cleared.
            Assert.Equal("212", _device.Received());
            AssertOnlyPowerOnEnabled();
            Assert.False(_service.SerialComPortIsOpen());
        }

        [Fact]
        public void SetPowerOnEnablesTheOtherButtonsAndSetPowerOffClosesThePort()
        {
            _service.SerialComPortChanged(_device.Path);

            _service.SetPowerOn();

            Assert.False(_service.ButtonResponse.ButtonPowerOn);
            Assert.True(_service.ButtonResponse.ButtonPowerOff);
            Assert.True(_service.ButtonResponse.ButtonLedStrobeMode);
            Assert.True(_service.ButtonResponse.ButtonLedDemoMode);
            Assert.True(_service.SerialComPortIsOpen());

            _service.SetPowerOff();

            // Power off sends 2 and then closes the port.
            Assert.Equal("212", _device.Received());
            Assert.False(_service.SerialComPortIsOpen());
        }

        [Fact]
        public void LedStrobeModeAndDemoModeAreSent()
        {
            _service.SerialComPortChanged(_device.Path);
            _service.SetPowerOn();

            _service.SetLedStrobeMode();
            _service.SetLedStrobeDemoMode();

            // Strobe and demo are sent only after power on has enabled them, giving 2, 1, 6, 7.
            Assert.Equal("2167", _device.Received());
        }

        [Theory]
        [InlineData(nameof(UsbSerialDataService.SetBuildProgressStateInElectronicDevice), "3")]
        [InlineData(nameof(UsbSerialDataService.SetBuildSucceededStateInElectronicDevice), "4")]
        [InlineData(nameof(UsbSerialDataService.SetBuildFailedStateInElectronicDevice), "5")]
        [InlineData(nameof(UsbSerialDataService.ResetHarwareDevice), "8")]
        [InlineData(nameof(UsbSerialDataService.SetLedStrobeMode), "6")]
        public void CommandsSetByHandOpenTheClosedPortAndAreSent(string method, string command)
        {
            _service.SerialComPortChanged(_device.Path);

            // Each method is invoked by name through reflection. None needs power on first, and
            // each opens the port itself.
            typeof(UsbSerialDataService).GetMethod(method).Invoke(_service, null);

            Assert.Equal("2" + command, _device.Received());
        }

        private void AssertOnlyPowerOnEnabled()
        {
            Assert.True(_service.ButtonResponse.ButtonPowerOn);
            Assert.False(_service.ButtonResponse.ButtonPowerOff);
            Assert.False(_service.ButtonResponse.ButtonLedStrobeMode);
            Assert.False(_service.ButtonResponse.ButtonLedDemoMode);
        }
    }
}
