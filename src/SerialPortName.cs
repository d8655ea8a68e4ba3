/*
 * Holds a Name and a Value string for one serial port.
 */
namespace TfsBuildMonitor
{
    public class SerialPortName
    {
        #region Prop

        public string Name { get; set; }
        public string Value { get; set; }

        #endregion
    }
}
