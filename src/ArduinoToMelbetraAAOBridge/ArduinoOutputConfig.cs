using System.Xml.Serialization;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// One output of a device, as the output dialogs save it. Digital and analog outputs use pin
    /// and a variable in outStringDef; LCD and LED outputs use outStringDef as display template.
    /// </summary>
    public class ArduinoOutputConfig
    {
        public OUTPUT_TYPE type;
        public byte pin;
        public string outStringDef;
        public byte columns;
        public byte rows;
        public byte dataPin;
        public byte clkPin;
        public byte csPin;
        public byte numDigits;
        public byte brightness;

        /// <summary>
        /// Run-time state, not kept in the profile: the last values sent, and the number the
        /// device gave this LED display when it connected.
        /// </summary>
        [XmlIgnore]
        public double lastDblValue;
        [XmlIgnore]
        public string[] lastStringValue;
        [XmlIgnore]
        public byte led7segIndex;

        /// <summary>
        /// The line shown in ManageOutputs, e.g. "LCD 16x2: %(A:FOO, Number)%".
        /// </summary>
        public override string ToString()
        {
            if (type == OUTPUT_TYPE.LCD)
                return type + " " + columns + "x" + rows + ": " + outStringDef;
            if (type == OUTPUT_TYPE.LED)
                return type + " " + numDigits + " digits on " + dataPin + "/" + clkPin + "/" + csPin + ": " + outStringDef;
            return type + " pin " + pin + ": " + outStringDef;
        }
    }
}
