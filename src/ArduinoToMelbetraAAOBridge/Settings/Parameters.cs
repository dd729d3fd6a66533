namespace ArduinoToMelbetraAAOBridge.Settings {
    using System;
    using System.Collections.Generic;
    
    
    /// <summary>
    /// Data class 
    /// </summary>
    public class Parameters {
        
        /// <summary>
        /// These property names become the XML element names in the saved profile. Renaming one
        /// makes older profiles lose that value.
        /// </summary>
        public int webApiSetID {
            get;
            set;
        }
        
        public String webApiIP {
            get;
            set;
        }
        
        public int webApiPort {
            get;
            set;
        }

        public List<Device> arduinoDevices {
            get;
            set;
        }
        
        public Parameters() {
            webApiSetID = 873;
            webApiIP = "127.0.0.1";
            webApiPort = 9080;
        }
    }
}
