/*
 * Four button flags that the serial service copies together through SetButtonState.
 */
namespace TfsBuildMonitor
{
    public class ButtonResponseModel
    {
        public bool ButtonPowerOn { get; set; }
        public bool ButtonPowerOff { get; set; }
        public bool ButtonLedStrobeMode { get; set; }
        public bool ButtonLedDemoMode { get; set; }
    }
}
