namespace ExitGames.Logging
{
    /// <summary>
    /// The LogManager class provides access to logger instances.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Returns a new logger for the calling class.
        /// </summary>
        /// <remarks>
        /// It's recommended to store the instance in a static field.
        /// </remarks>
        /// <returns>The logger to use for the given class.</returns>
        public static ILogger GetCurrentClassLogger()
        {
            // Every call creates a separate logger with its own enabled flags, so turning a level
            // off on one instance does not affect others.
            return new UnityLogger();
        }

    }
}
