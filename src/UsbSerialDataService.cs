/*
 * Drives a device over a serial port by writing one-character command codes, and reads back
 * comma-separated sensor readings. SetBuildSpecsModel stores the latest build summary, and
 * SetStateInElectronicDevice turns it into an LED command before it reads and averages the T and H
 * values waiting on the port. The port lives in a static field that every instance shares. Open,
 * write and close swallow exceptions, so a failure shows only in IsSerialPortOpen. ButtonResponse
 * mirrors the power state after power commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;

namespace TfsBuildMonitor
{
    public class UsbSerialDataService
    {
        #region Consts

        /// <summary>
        /// Each command is written verbatim as a single-character string with no terminator.
        /// </summary>
        private const string PowerOn = "1";
        private const string PowerOff = "2";
        private const string LedModeBuildStatusInProgress = "3";
        private const string LedModeBuildStatusSucceeded = "4";
        private const string LedModeBuildStatusFailed = "5";
        private const string LedStrobeMode = "6";
        private const string LedStrobeDemoMode = "7";
        private const string ResetHardware = "8";

        #endregion

        #region Fields

        /// <summary>
        /// Static, so every instance shares one port; OpenSerialComPort swaps in a new SerialPort
        /// object that the other instances then use as well.
        /// </summary>
        private static SerialPort _serialComPort;
        #endregion

        #region Props

        public string SelectedSerialComPort { get; set; }
        public string SerialTxtReceived { get; set; }
        public BuildSpecsModel CurrentBuildSpecsModel { get; set; }
        public bool IsSerialPortOpen { get; set; }
        /// <summary>
        /// These hold the last averages and start at zero; a read with no valid T or H token leaves
        /// them unchanged.
        /// </summary>
        public decimal AverageTemperature { get; set; }
        public decimal AverageHumidity { get; set; }

        public ButtonResponseModel ButtonResponse { get; set; }

        #endregion

        #region Ctor

        public UsbSerialDataService()
        {
            _serialComPort = new SerialPort();
            CurrentBuildSpecsModel = new BuildSpecsModel();
            ButtonResponse = new ButtonResponseModel();
        }

        #endregion

        #region Method

        public void SetBuildSpecsModel(BuildSpecsModel currentBuildSpecsModel)
        {
            CurrentBuildSpecsModel = currentBuildSpecsModel;
        }

        /// <summary>
        /// With flags from BuildStatusService, at most one LED code is sent. In progress, whether
        /// or not a build also failed, sends 3; failed alone sends 5; all succeeded, or an empty
        /// list, sends 4. If none of the flags is true, for example when only stopped builds exist,
        /// nothing is sent, but the method still reads the port's pending text into the averages.
        /// </summary>
        public void SetStateInElectronicDevice()
        {
            if (!SerialComPortIsOpen())
            {
                // Open failures are swallowed, so each write below checks again whether the port
                // is open.
                OpenSerialComPort();
            }

            //Als build in progress
            if (CurrentBuildSpecsModel.IsBuildInProgress && !CurrentBuildSpecsModel.IsBuildFailed)
            {
                if (SerialComPortIsOpen())
                    WriteToSerialComPort(LedModeBuildStatusInProgress);
            }

            //Als build is failed
            if (CurrentBuildSpecsModel.IsBuildFailed && !CurrentBuildSpecsModel.IsBuildInProgress)
            {
                if (SerialComPortIsOpen())
                    WriteToSerialComPort(LedModeBuildStatusFailed);
            }

            //Als in build progress en failed, geef prioriteit aan in build progress
            if (CurrentBuildSpecsModel.IsBuildInProgress && CurrentBuildSpecsModel.IsBuildFailed)
            {
                //Als build is failed, maak er je build in progress van
                if (SerialComPortIsOpen())
                    WriteToSerialComPort(LedModeBuildStatusInProgress);
            }

            //Als build succeeded
            if (CurrentBuildSpecsModel.IsBuildSucceeded)
            {
                if (SerialComPortIsOpen())
                    WriteToSerialComPort(LedModeBuildStatusSucceeded);
            }

            //Temperatuur en luchtvochtigheid van de sensoren uitlezen
            if (SerialComPortIsOpen())
                PutSerialDataInArray(_serialComPort.ReadExisting());
        }

        /// <summary>
        /// If the port is still closed here, WriteToSerialComPort retries the open once; any
        /// failure drops the reset command silently.
        /// </summary>
        public void ResetHarwareDevice()
        {
            if (!SerialComPortIsOpen())
            {
                OpenSerialComPort();
            }

            WriteToSerialComPort(ResetHardware);
        }

        /// <summary>
        /// Keeps the comma-separated tokens that start with T or H and whose remainder parses as an
        /// invariant-culture decimal. For example, "T21.5,H40,T22.5,X1" gives temperatures 21.5 and
        /// 22.5 and humidity 40. An empty string yields no values.
        /// </summary>
        public void PutSerialDataInArray(string serialData)
        {
            string[] result = serialData.Split(',');
            var temperatures = new List<decimal>();
            var humidities = new List<decimal>();

            for (int i = 0; i <= result.Length - 1; i++)
            {
                decimal value;

                if (result[i].StartsWith("T"))
                {
                    if (decimal.TryParse(result[i].Substring(1), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                        temperatures.Add(value);
                }

                if (result[i].StartsWith("H"))
                {
                    if (decimal.TryParse(result[i].Substring(1), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                        humidities.Add(value);
                }
            }

            CalculateTempAndHumidity(temperatures, humidities);
        }

        public void CalculateTempAndHumidity(List<decimal> temperatureList, List<decimal> humidityList)
        {
            // Each average covers only this read; T21.5 and T22.5 give 22. An empty list skips the
            // update, because Average throws on an empty sequence.
            if (temperatureList.Any())
            {
                AverageTemperature = temperatureList.Average();
            }

            if (humidityList.Any())
            {
                AverageHumidity = humidityList.Average();
            }
        }

        /// <summary>
        /// Unlike SetStateInElectronicDevice, these three methods send a fixed LED code without
        /// looking at the build model or reading sensor data.
        /// </summary>
        public void SetBuildProgressStateInElectronicDevice()
        {
            if (!SerialComPortIsOpen())
            {
                OpenSerialComPort();
            }

            WriteToSerialComPort(LedModeBuildStatusInProgress);
        }

        public void SetBuildFailedStateInElectronicDevice()
        {
            if (!SerialComPortIsOpen())
            {
                OpenSerialComPort();
            }

            WriteToSerialComPort(LedModeBuildStatusFailed);
        }

        public void SetBuildSucceededStateInElectronicDevice()
        {
            if (!SerialComPortIsOpen())
            {
                OpenSerialComPort();
            }

            WriteToSerialComPort(LedModeBuildStatusSucceeded);
        }

        //Set power on serial arduino
        public void SetPowerOn()
        {
            if (!SerialComPortIsOpen())
            {
                OpenSerialComPort();
            }

            // Button state is updated only when the port opened, but before the write, so it
            // changes even if the write fails silently.
            if (SerialComPortIsOpen())
            {
                SetPowerOnButtonState();
            }

            WriteToSerialComPort(PowerOn);
        }

        //Set power off serial arduino
        public void SetPowerOff()
        {
            if (!SerialComPortIsOpen())
            {
                OpenSerialComPort();
            }

            // The button state switches to powered-off even when the open attempt above failed.
            SetPowerOffButtonState();
            WriteToSerialComPort(PowerOff);
            // Power off also closes the port; the next command reopens it through
            // OpenSerialComPort.
            CloseSerialComPort();
        }

        //Set build status in progress
        public void SetBuildStatusInProgress()
        {
            // These five methods write directly and depend on WriteToSerialComPort's own reopen
            // when the port is closed.
            WriteToSerialComPort(LedModeBuildStatusInProgress);
        }

        //Set build status in succeeded
        public void SetBuildStatusSucceeded()
        {
            WriteToSerialComPort(LedModeBuildStatusSucceeded);
        }

        //Set build status in Failed
        public void SetBuildStatusFailed()
        {
            WriteToSerialComPort(LedModeBuildStatusFailed);
        }

        //Set led strobe mode
        public void SetLedStrobeMode()
        {
            WriteToSerialComPort(LedStrobeMode);
        }

        //Set led strobe demo mode
        public void SetLedStrobeDemoMode()
        {
            WriteToSerialComPort(LedStrobeDemoMode);
        }

        /// <summary>
        /// Copies the four values into the existing ButtonResponse instead of replacing it, so
        /// holders of that object see the change; returns the argument, not ButtonResponse.
        /// </summary>
        public ButtonResponseModel SetButtonState(ButtonResponseModel setButtonState)
        {
            ButtonResponse.ButtonLedDemoMode = setButtonState.ButtonLedDemoMode;
            ButtonResponse.ButtonLedStrobeMode = setButtonState.ButtonLedStrobeMode;
            ButtonResponse.ButtonPowerOff = setButtonState.ButtonPowerOff;
            ButtonResponse.ButtonPowerOn = setButtonState.ButtonPowerOn;
            return setButtonState;
        }

        //Reset COM port
        public void SerialComPortChanged(string selectedComPort)
        {
            // Stored first, because both branches open the port by this name.
            SelectedSerialComPort = selectedComPort;

            // If the previously selected port is still open, power-off goes to that port and
            // closes it. Otherwise opening with a blank name fails quietly, and only the button
            // state changes.
            if (selectedComPort == null || string.IsNullOrWhiteSpace(selectedComPort))
            {
                SetPowerOff();
                SetPowerOffButtonState();
            }
            else
            {
                ResetSerialComPort();
            }
        }

        //Indicates if COM port is open
        public bool SerialComPortIsOpen()
        {
            // Refreshes IsSerialPortOpen as a side effect, so that property is current only after
            // a call to this method.
            IsSerialPortOpen = _serialComPort.IsOpen;
            return _serialComPort.IsOpen;
        }

        //Close COM port
        public void CloseSerialComPort()
        {
            try
            {
                _serialComPort.Close();
            }
            catch (Exception)
            {
            }
        }

        //Open COM port
        public void OpenSerialComPort()
        {
            try
            {
                if (!SerialComPortIsOpen())
                {
                    // Runs only when the port is closed, so the replaced object was not open. All
                    // settings other than name and baud keep the SerialPort defaults, which match
                    // the None, 8 and One that ResetSerialComPort sets.
                    _serialComPort = new SerialPort();
                    _serialComPort.Close();
                    _serialComPort.PortName = SelectedSerialComPort;
                    _serialComPort.BaudRate = 9600;
                    _serialComPort.Open();
                }
                else
                {
                    // If the port is already open, it is reopened through ResetSerialComPort,
                    // which also powers the device off and closes the port again.
                    ResetSerialComPort();
                }
            }
            catch (Exception)
            {
            }
        }

        //Write string to com port
        public void WriteToSerialComPort(string serialString)
        {
            try
            {
                if (SerialComPortIsOpen())
                {
                    _serialComPort.Write(serialString);
                }
                else
                {
                    // When the port is closed, it is reopened first.
                    OpenSerialComPort();
                    // If the open just attempted failed, Write on the closed port throws, and the
                    // catch below drops the command.
                    _serialComPort.Write(serialString);
                }
            }
            catch (Exception)
            {
            }
        }

        //Set to default options of COM port
        public void ResetSerialComPort()
        {
            try
            {
                // Closing first lets the name and line settings change on the same SerialPort
                // object before it reopens.
                _serialComPort.Close();
                _serialComPort.PortName = SelectedSerialComPort;
                _serialComPort.BaudRate = 9600;
                _serialComPort.Parity = Parity.None;
                _serialComPort.DataBits = 8;
                _serialComPort.StopBits = StopBits.One;
                _serialComPort.Open();
                // SetPowerOff closes the port again. A successful reset therefore ends with
                // power-off sent and the port closed, and the next write reopens it.
                SetPowerOff();
                SetPowerOffButtonState();
            }
            catch (Exception)
            {
            }
        }

        //Private Methods
        #region Helpers

        private void SetPowerOffButtonState()
        {
            // After power-off only ButtonPowerOn is true; SetPowerOnButtonState sets the exact
            // inverse of all four flags.
            var setButtonState = new ButtonResponseModel
            {
                ButtonPowerOff = false,
                ButtonPowerOn = true,
                ButtonLedDemoMode = false,
                ButtonLedStrobeMode = false
            };

            SetButtonState(setButtonState);
        }

        private void SetPowerOnButtonState()
        {
            var setButtonState = new ButtonResponseModel
            {
                ButtonPowerOff = true,
                ButtonPowerOn = false,
                ButtonLedDemoMode = true,
                ButtonLedStrobeMode = true
            };

            SetButtonState(setButtonState);
        }

        #endregion

        #endregion
    }
}
