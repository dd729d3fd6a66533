/*
 * Pairs an event number with a value; Equals matches on evt only, ignoring toset.
 */
namespace ArduinoToMelbetraAAOBridge.JSON {
    using System;
    
    
    public class KeyEvent {
        public int evt { get; set; }
        public int toset { get; set; }

        public bool Equals(KeyEvent other) {
            return evt.Equals(other.evt);
        }
    }
}
