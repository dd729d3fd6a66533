/*
 * Holds the lists exchanged as JSON: axes, buttons, triggers, scripts, and variables to read and
 * set. AddVar, GetValue and GetStringValue create the lists they need on first use. Names
 * containing ", String" go to getstringvars, others to getvars. Both getters return a stored value
 * by exact name, or a blank (0 or "") when the name is unknown. An unknown name of the matching
 * kind is appended, so later reads can find it.
 */
namespace ArduinoToMelbetraAAOBridge.JSON {
    using System;
    using System.Collections.Generic;
    
    
    public class CommObject {
        
        // Properties list
        public List<Axis> axis { get; set; }

        public List<Button> buttons { get; set; }

        public List<Trigger> triggers { get; set; }

        public List<SimVar> getvars {get;set;}
        public List<SimVar> setvars {get;set;}
        public List<SimStringVar> getstringvars {get;set;}
        public List<Script> scripts { get; set; }

        public bool AddVar(SimVar lv) {
            if (getvars == null) {
                getvars = new List<SimVar>();
            }
            if (getstringvars == null) {
                getstringvars = new List<SimStringVar>();
            }
            // The ", String" test is case-sensitive, so ", string" lands in getvars.
            if (lv.var.Contains(", String")) {
                SimStringVar stringVar = new SimStringVar();
                stringVar.var = lv.var;
                stringVar.value = "";
                // List.Contains uses SimStringVar.Equals through IEquatable, matching names only,
                // so a repeated name returns false whatever its value.
                if (!getstringvars.Contains(stringVar)) {
                    getstringvars.Add(stringVar);
                    return true;
                }
            }
            else {
                if (!getvars.Contains(lv)) {
                    getvars.Add(lv);
                    return true;
                }
            }
            return false;
        }
        
        public double GetValue(string varName) {
            if (getvars == null) {
                getvars = new List<SimVar>();
            }
            foreach (var item in getvars) {
                if (item.var.Equals(varName)) {
                    return item.value;
                }
            }
            // A ", String" name is never added to getvars here, so GetValue("X, String") keeps
            // returning 0 and leaves it to GetStringValue.
            if (!varName.Contains(", String")) {
                var sv = new SimVar();
                sv.var = varName;
                getvars.Add(sv);
            }
            return 0;
        }
        
        /// <summary>
        /// A name that is not found returns "", and ", String" names are appended with the value "",
        /// as AddVar sets it.
        /// </summary>
        public string GetStringValue(string varName) {
            if (getstringvars == null) {
                getstringvars = new List<SimStringVar>();
            }
            foreach (var item in getstringvars) {
                if (item.var.Equals(varName)) {
                    return item.value;
                }
            }
            if (varName.Contains(", String")) {
                var sv = new SimStringVar();
                sv.var = varName;
                sv.value = "";
                getstringvars.Add(sv);
            }
            return "";
        }
    }
}
