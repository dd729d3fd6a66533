namespace ArduinoToMelbetraAAOBridge {
    /// <summary>
    /// Describes the actions which the Arduino can send to PC.
    /// </summary>
    public enum ARDUINO_ACTION {
        GENERIC, INITIALIZE, FAILED, SHOW_CURSOR, HIDE_CURSOR
    }

    /// <summary>
    /// Implicit values run 0 to 4, and the model-name mappings in AddDevice and EditDevice target
    /// these members.
    /// </summary>
    public enum DEVICE_TYPE {
        ARDUINO_MEGA, ARDUINO_NANO, ARDUINO_UNO, ARDUINO_PRO_MICRO, ARDUINO_EVERY
    }
}
