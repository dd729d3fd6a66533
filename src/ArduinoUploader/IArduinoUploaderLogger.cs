using System;

namespace ArduinoUploader
{
    /// <summary>
    ///     Allows to log messages in different levels.
    /// </summary>
    /// <remarks>
    ///     You can implement your own logger by using the interface <see cref="IArduinoUploaderLogger" />.
    /// </remarks>
    public interface IArduinoUploaderLogger
    {
        /// <summary>
        ///     Logs a trace message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Trace(string message);

        /// <summary>
        ///     Logs a debug message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Debug(string message);

        /// <summary>
        ///     Logs an info message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Info(string message);

        /// <summary>
        ///     Logs an warn message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Warn(string message);

        /// <summary>
        ///     Logs an error message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        void Error(string message, Exception exception);
    }
}
