namespace ArduinoDriver.SerialProtocol
{
    /// <summary>
    /// Determines the order of writing bits.
    /// </summary>
    public enum BitOrder
    {
        /// <summary>
        /// Least significant bit first.
        /// </summary>
        LSBFIRST,

        /// <summary>
        /// Most significant bit first.
        /// </summary>
        MSBFIRST
    }
}
