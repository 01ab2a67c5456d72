/*
 * Collects log lines in memory: Info, Warn and Error each pass a padded level tag to AddMessage,
 * which prepends a local HH:mm:ss timestamp, and Flush drains the buffer.
 */
using ADToBelterenSync.Domain;

namespace ADToBelterenSync.API.Logging
{
    public class ProgramListLogger : IProgramLogger
    {
        private readonly List<string> _messages = [];

        public IList<string> Flush()
        {
            // The copy is taken before Clear so the returned list keeps this batch while later
            // messages start a new one.
            List<string> programLogs = new(_messages);
            _messages.Clear();
            return programLogs;
        }

        public void Info(string message)
        {
            AddMessage(" Info  " + message);
        }

        public void Error(string message)
        {
            AddMessage(" Error " + message);
        }

        public void Warn(string message)
        {
            AddMessage(" Warn  " + message);

        }

        private void AddMessage(string message)
        {
            _messages.Add($"[{FormattedTimestamp()}] {message}");
        }

        public static string FormattedTimestamp() => DateTime.Now.ToString("HH:mm:ss");
    }
}
