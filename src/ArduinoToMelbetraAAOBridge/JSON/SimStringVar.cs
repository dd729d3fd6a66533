/*
 * Named string variable; equality matches var names only. length() adds name length, value length
 * and 24, so "AB" with "xyz" gives 29.
 */
namespace ArduinoToMelbetraAAOBridge.JSON {
    using System;
    
    
    public class SimStringVar : IEquatable<SimStringVar> {
        
        public string var {
            get;
            set;
        }
        
        public string value {
            get;
            set;
        }
        
        public int length() {
            return (((this.var.Length + this.value.ToString().Length) + 24));
        }

        public bool Equals(SimStringVar other) {
            return var.Equals(other.var);
        }
    }
}
