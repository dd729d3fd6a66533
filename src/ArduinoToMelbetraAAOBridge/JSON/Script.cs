/*
 * Holds script text; length() returns code length plus 10.
 */
namespace ArduinoToMelbetraAAOBridge.JSON {
    
    
    public class Script {
        
        public string code;
        
        public int length() {
            return (this.code.Length + 10);
        }
    }
}
