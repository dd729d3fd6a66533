namespace ArduinoToMelbetraAAOBridge.Settings {
    using ArduinoToMelbetraAAOBridge;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Definitions singleton class
    /// </summary>
    public class Definitions {
        
        /// <summary>
        /// Plain static flag, not read from or saved to the profile.
        /// </summary>
        public static Boolean DEBUG_MODE = false;
        
        /// <summary>
        /// For conversions
        /// </summary>
        public static DateTime dt1970 = new DateTime(1970, 1, 1);
        
        public static double NmInFeet = 6076.12;
        
        public static double NmInMeters = 1852;
        
        public static double FeetInMeters = 0.3048;
        
        /// <summary>
        /// Derived from FeetInMeters, about 3.2808.
        /// </summary>
        public static double MetersInFeet = 1 / FeetInMeters;
        
        public static double FeetPerSecondInKnots = 0.592484;
        
        public static double KnotsInFeetPerSecond = 1.6878092;
        
        public static string iconDisConnected = "pack://application:,,,/ArduinoToMelbetraAAOBridge;component/Resources/led_circle_green_dark.png";
        
        public static string iconConnected = "pack://application:,,,/ArduinoToMelbetraAAOBridge;component/Resources/led_circle_green_bright_dark.png";
        
        public static string[] varGetHeaders = new string[] {
                "(A:",
                "(P:",
                "(E:",
                "(L:",
                "(H:",
                "(PMDG:"};
        
        // single instance
        private static Definitions instance;
        
        public string version;
        
        public string configPath;
        
        public string configFile;
        
        private string logFileName;
        
        private Parameters parameters;
        
        /// <summary>
        /// Single instance property
        /// </summary>
        public static Definitions Instance {
            // Created on first access. The constructor creates the config folder and deletes old
            // logs, so that first access touches the disk.
            get {
                if ((instance == null)) {
                    instance = new Definitions();
                }
                return instance;
            }
        }
        
        /// <summary>
        /// keep convention, invisible constructor
        /// </summary>
        private Definitions() {
            parameters = new Parameters();
            // Major, then minor and build padded to two digits, e.g. version 1.2.3 gives "1.02
            // b03".
            this.version = ((Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + ".") 
                        + (make2Digits(Assembly.GetEntryAssembly().GetName().Version.Minor) + (" b" + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Build))));
            // Resolves to LocalApplicationData\MELBETRA_SI\ArduinoBridge.
            this.configPath = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) 
                        + (Path.DirectorySeparatorChar.ToString() + ("MELBETRA_SI" 
                        + (Path.DirectorySeparatorChar.ToString() + "ArduinoBridge"))));
            // Problems can occur if we straight away try and write to this directory.
            // Make sure it exists before it has to be accessed.
            if ((Directory.Exists(this.configPath) == false)) {
                // Must exist before CleanUpLogs and before the first logIt call.
                Directory.CreateDirectory(this.configPath);
            }
            this.configFile = Path.Combine(this.configPath, "MelbetraArduinoBridgeProfile.xml");
            // Named by time of day only, e.g. 14:05:09 gives BridgeLog_140509.txt. A later start
            // at the same second on another day appends to that file if it still exists.
            this.logFileName = Path.Combine(this.configPath, "BridgeLog_" + (make2Digits(DateTime.Now.Hour) 
                            + (make2Digits(DateTime.Now.Minute) + (make2Digits(DateTime.Now.Second) + ".txt"))));
             CleanUpLogs();
        }
        
        public int WebApiID {
            get {
                return parameters.webApiSetID;
            }
            set {
                parameters.webApiSetID = value;
            }
        }
        
        public string WebApiIP {
            get {
                return parameters.webApiIP;
            }
            set {
                parameters.webApiIP = value;
            }
        }
        
        public int WebApiPort {
            get {
                return parameters.webApiPort;
            }
            set {
                parameters.webApiPort = value;
            }
        }

        /// <summary>
        /// List of devices, what else???
        /// </summary>
        public List<Device> ArduinoDevices {
            // Creates the list on demand, so callers never get null here.
            get {
                if ((parameters.arduinoDevices == null)) {
                    parameters.arduinoDevices = new List<Device>();
                }
                return parameters.arduinoDevices;
            }
        }
        
        /// <summary>
        /// Reads the XML profile/config file 
        /// </summary>
        public void ReadXML() {
            try {
                // Create an XML serialiser for the parameters
                XmlSerializer serialiser = new XmlSerializer(typeof(Parameters));

                // Open the file and read it
                using (StreamReader reader = new StreamReader(configFile)) {
                    this.parameters = ((Parameters)(serialiser.Deserialize(reader)));

                    // Log to file
                    logIt("Config file read OK: " + this.parameters.arduinoDevices.Count.ToString() + " Devices");
                }
            }
            catch (Exception e) {
                // Log to file
                logIt("Error reading config file: " + e.Message);
                logIt("Path: " + this.configFile);
                // Forces the defaults below, so parameters is never left half-read.
                this.parameters = null;
            }
            
            // If unable to load then use defaults
            if ((this.parameters == null)) {
                logIt("New Parameters");
                // Defaults come from the Parameters constructor, with an empty device list added.
                this.parameters = new Parameters();
                this.parameters.arduinoDevices = new List<Device>();
            }
        }
        
        /// <summary>
        /// Writes XML profile/config file
        /// </summary>
        public void WriteXML() {
            // Before writing, the profile is rotated into _1, _2 and _3, keeping at most three
            // backups. Example: profile, _1 and _2 exist, so the scan stops at i = 3. Then _2
            // moves to _3, _1 moves to _2, and the profile moves to _1. Moves run from the highest
            // number down because File.Move throws when the target already exists.
            try {
                // Shuffle last written profiles along by 1 before writing the new one and store last 3
                int i = 0;

                // A null configFile becomes "", which File.Exists reports as absent, so i stays 0
                // and nothing is rotated.
                string configFilename = configFile ?? "";
                while (File.Exists(configFilename)) {
                    i++;
                    configFilename = Path.Combine(configPath, "MelbetraArduinoBridgeProfile_" + i.ToString() + ".xml");
                }
                // If there are 4 profiles then delete oldest (3)
                if (i == 4) {
                    File.Delete(Path.Combine(configPath, "MelbetraArduinoBridgeProfile_3.xml"));
                    i = 3;
                }
                // Now move the files along by 1
                while (i > 1) {
                    File.Move(Path.Combine(configPath, "MelbetraArduinoBridgeProfile_" + (i - 1).ToString() + ".xml"), 
                                Path.Combine(configPath, "MelbetraArduinoBridgeProfile_" + i.ToString() + ".xml"));
                    i--;
                }

                // Move the current profile to _1
                if (File.Exists(configFile)) {
                    File.Move(configFile, Path.Combine(configPath, "MelbetraArduinoBridgeProfile_1.xml"));
                }
                
                // Serialise in an XML file
                XmlSerializer serialiser = new XmlSerializer(typeof(Parameters));
                using (StreamWriter writer = new StreamWriter(configFile)) {
                    serialiser.Serialize(writer, parameters);
                }
            }
            catch (Exception e) {
                // Log to file
                logIt("Error writing config file: " + e.Message);
            }        
        }
        
        /// <summary>
        /// Convenient methods for date conversions etc
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static String make2Digits(int val) {
            // Values below 10 get a leading zero and values of 100 or more keep their last three
            // characters. Examples: 7 gives "07", 42 gives "42", 1234 gives "234".
            String result = val.ToString();
            if ((val < 10)) {
                result = ("0" + result);
            }
            if ((val >= 100)) {
                result = result.Substring((result.Length - 3));
            }
            return result;
        }
        
        /// <summary>
        /// Logging methods
        /// </summary>
        /// <param name="s"></param>
        public void logIt(String s) {
            // Any failure is swallowed, so logging never throws to the caller.
            try {
                using (StreamWriter sw = new StreamWriter(logFileName, true)) {
                    DateTime dt = DateTime.Now;
                    // The date format follows the current culture. Milliseconds are not padded, so
                    // 7 ms prints as ".7".
                    sw.WriteLine((dt.ToString() 
                                    + ("." + (dt.Millisecond.ToString() + (" : " + s)))));
                }
            }
            catch {
            }
        }
        
        /// <summary>
        /// Deletes all log files more than 3 days old
        /// </summary>
        private void CleanUpLogs() {
            DirectoryInfo di = new DirectoryInfo(this.configPath);
            //Remove any log files more than 3 days old
            if (di.Exists) {
                TimeSpan ts;
                // Matches every .txt file in the config folder, not only BridgeLog files.
                FileInfo[] fiArr = di.GetFiles("*.txt");
                foreach (FileInfo fi in fiArr) {
                    ts = new TimeSpan((DateTime.Now.Ticks - fi.LastWriteTime.Ticks));
                    // Age is taken from the last write time. A file written exactly three days ago
                    // is deleted.
                    if ((ts.TotalDays >= 3)) {
                        // Silently catch illegal operations as can happen if temporary
                        // file writing to directory
                        try {
                            fi.Delete();
                        }
                        catch {
                        }
                    }
                }
            }
        }
    }
}
