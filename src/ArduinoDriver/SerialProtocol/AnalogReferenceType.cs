namespace ArduinoDriver.SerialProtocol
{
    /// <summary>
    /// Defines the analog reference types for <see cref="ArduinoDriver.SerialProtocol.SerialProtocolDriver.AnalogReference"/>.
    /// More detailed explanation can be found here: https://www.arduino.cc/en/Reference/AnalogReference
    /// </summary>
    public enum AnalogReferenceType
    {
        /// <summary>
        /// Members take implicit values 0 to 4 in this order, so reordering shifts them.
        /// </summary>
        Default,
        Internal,
        Internal1v1,
        Internal2v56,
        External
    }
}
