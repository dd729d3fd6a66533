/*
 * Named numeric variable; IEquatable equality compares var names only, so lists deduplicate by
 * name.
 */
namespace ArduinoToMelbetraAAOBridge.JSON {
    using System;
    
    
    public class SimVar : IEquatable<SimVar> {
        public string var { get; set; }
        public double value { get; set; }

        public bool Equals(SimVar other) {
            return var.Equals(other.var);
        }
    }
}
