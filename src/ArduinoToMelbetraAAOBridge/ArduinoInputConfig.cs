using ArduinoDriver.SerialProtocol;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// One input of a device, as the input dialogs save it. An encoder uses pin and pinB; its right
    /// turn sends SendButtonId or SendScript, its left turn SendButtonIdB or SendScriptB. A null
    /// script means the button is sent.
    /// </summary>
    public class ArduinoInputConfig
    {
        public REQUEST_TYPE type;
        public byte pin;
        public byte pinB;
        public byte stepType;
        public PinMode PinMode;
        public bool reversed;
        public int SendButtonId;
        public int SendButtonIdB;
        public string SendScript;
        public string SendScriptB;

        /// <summary>
        /// The line shown in ManageInputs, e.g. "ENCODER pins 2/3: button 1 / button 2".
        /// </summary>
        public override string ToString()
        {
            string result = type + (type == REQUEST_TYPE.ENCODER ? " pins " + pin + "/" + pinB : " pin " + pin) + ": ";
            result += SendScript != null ? "script " + SendScript : "button " + SendButtonId;
            if (type == REQUEST_TYPE.ENCODER)
                result += " / " + (SendScriptB != null ? "script " + SendScriptB : "button " + SendButtonIdB);
            return result;
        }
    }
}
