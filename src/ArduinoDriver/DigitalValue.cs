namespace ArduinoDriver
{
    /// <summary>
    /// Digital value for turning pins low or high.
    /// </summary>
    public enum DigitalValue
    {
        /// <summary>
        /// Defines the value low.
        /// </summary>
        Low = 0,

        /// <summary>
        /// Defines the value high.
        /// </summary>
        High = 1
    }
}
