namespace ArduinoUploader.BootloaderProgrammers.Protocols
{
    /// <summary>
    ///     A message to the bootloader.
    /// </summary>
    internal interface IMessage
    {
        /// <summary>
        ///     Gets or sets the bytes of the command.
        /// </summary>
        byte[] Bytes { get; set; }
    }
}
