/*
 * Pairs an event type with a code and renders them as a single bracketed string.
 */
namespace ArduinoToMelbetraAAOBridge.Helpers
{
    public class EventWrapper
    {
        public string EventType;
        public string EventCode;

        public EventWrapper(string type, string code)
        {
            EventType = type;
            EventCode = code;
        }

        public override string ToString()
        {
            // For type "K" and code "X", this returns "(>K:X)".
            return "(>" + EventType + ":"+ EventCode + ")";
        }       

    }
}
