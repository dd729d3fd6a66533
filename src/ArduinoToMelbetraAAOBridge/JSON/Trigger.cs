/*
 * Data carrier pairing an event name with a numeric value.
 */
namespace ArduinoToMelbetraAAOBridge.JSON {
    public class Trigger {
        public string evt { get; set; }
        public double value { get; set; }
    }
}
