using ArduinoDriver;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// An input of a device that MainWindow sends to AAO: a script with the value, or else a
    /// button on channel with the value.
    /// </summary>
    public class ArduinoInputAction
    {
        public int channel;
        public int button;
        public int value;
        public string script;
    }

    public class ArduinoDigitalOutAction
    {
        public byte pin;
        public DigitalValue value;

        public ArduinoDigitalOutAction(byte pin, DigitalValue value)
        {
            this.pin = pin;
            this.value = value;
        }
    }

    /// <summary>
    /// A PWM value of 0 to 255 on pin.
    /// </summary>
    public class ArduinoAnalogOutAction
    {
        public byte pin;
        public byte value;

        public ArduinoAnalogOutAction(byte pin, byte value)
        {
            this.pin = pin;
            this.value = value;
        }
    }

    public class ArduinoLCDOutAction
    {
        public byte row;
        public string text;

        public ArduinoLCDOutAction(byte row, string text)
        {
            this.row = row;
            this.text = text;
        }
    }

    public class ArduinoLEDOutAction
    {
        public byte led7segIndex;
        public string text;

        public ArduinoLEDOutAction(byte led7segIndex, string text)
        {
            this.led7segIndex = led7segIndex;
            this.text = text;
        }
    }
}
