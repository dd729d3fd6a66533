/*
 * Data carrier for one axis: device, channel and axis numbers, a value, and devMin and devMax
 * limits.
 */
namespace ArduinoToMelbetraAAOBridge.JSON
{
    using System;

    public class Axis
    {
        public int dev { get; set; }
        public int chn { get; set; }
        public int axis { get; set; }
        public int value { get; set; }

        public Int32 devMin { get; set; }
        public Int32 devMax { get; set; }
    }
}
