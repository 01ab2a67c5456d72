using ADToBelterenSync.API.Config;
using Serilog;

namespace ADToBelterenSync.API.Logging
{
    /// <summary>
    /// Writes the program's messages through Serilog, as Config/serilog.json sets it up
    /// </summary>
    public class ProgramLogger : IProgramLogger
    {
        /// <summary>
        /// Must run before any logging. Until then Log.Logger is Serilog's silent default and
        /// messages are lost.
        /// </summary>
        public static void ConfigureLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(Configuration.GetConfiguration())
                .CreateLogger();
        }

        /// <summary>
        /// Nothing is buffered here, so Flush always returns an empty list.
        /// </summary>
        public IList<string> Flush() => [];

        /// <summary>
        /// The message is passed as a property rather than as the template. :l writes it without
        /// quotes, and braces in it are not parsed.
        /// </summary>
        public void Info(string message) => Log.Information("{Message:l}", message);

        public void Error(string message) => Log.Error("{Message:l}", message);

        public void Warn(string message) => Log.Warning("{Message:l}", message);
    }
}
