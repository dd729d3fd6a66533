namespace ArduinoDriver.SerialProtocol
{
    /// <summary>
    /// Defines the pin modes.
    /// </summary>
    public enum PinMode
    {
        /// <summary>
        /// Input pin mode. Used for reading digital pin.
        /// </summary>
        Input,

        /// <summary>
        /// Input pin mode with internal pull-up resistor.
        /// </summary>
        InputPullup,

        /// <summary>
        /// Output pin mode. Used for writing digital pins.
        /// </summary>
        Output
    }
}
