/*
 * Data carrier for one button; bval's DefaultValue(-1) is metadata only, and new instances hold 0.
 */
namespace ArduinoToMelbetraAAOBridge.JSON
{
    using System.ComponentModel;

    public class Button
    {
        public int dev { get; set; }
        public int chn { get; set; }
        public int btn { get; set; }
        [DefaultValue(-1)]
        public int bval { get; set; }
    }
}
