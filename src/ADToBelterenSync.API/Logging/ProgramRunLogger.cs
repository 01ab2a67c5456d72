/*
 * Wraps an ILogger so program-run messages carry a ProgramRun=true scope and, after BeginRun, a
 * RunId scope stamped from the local time. A minimum level is read once from ProgramRunLogLevel in
 * the JSON configuration, and messages below it are dropped before they reach the logger. A
 * missing or unknown value means LogLevel.None, which drops every message. Dispose ends the
 * current run scope.
 */
using ADToBelterenSync.API.Config;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace ADToBelterenSync.API.Logging
{
    public class ProgramRunLogger: IProgramRunLogger, IDisposable
    {
        private readonly ILogger<ProgramRunLogger> _logger;
        private IDisposable _runScope;
        private string _currentRunId;
        /// <summary>
        /// Shared by all instances; each log call opens it as a short-lived scope around just that
        /// one message.
        /// </summary>
        private static readonly Dictionary<string, object> _programRunTag =
            new Dictionary<string, object> { ["ProgramRun"] = true };

        // Read minimum level once — no logger needed
        private readonly LogLevel _minimumLevel;

        public ProgramRunLogger(ILogger<ProgramRunLogger> logger)
        {
            _logger = logger;
            var configLevel = Configuration.GetConfiguration().GetValue<string>("ProgramRunLogLevel");
            _minimumLevel = ParseLevel(configLevel);
        }

        public void BeginRun()
        {
            // The id is local time to the millisecond, so two runs started in the same millisecond
            // get the same id.
            _currentRunId = DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
            // Ends the previous run's scope before opening a new one, so repeated BeginRun calls
            // do not stack RunId scopes.
            _runScope?.Dispose();
            _runScope = _logger.BeginScope(new Dictionary<string, object>
            {
                ["RunId"] = _currentRunId
            });
        }

        public void LogDebug(string message)
        {
            if (!ShouldLog(LogLevel.Debug)) return;
            using (_logger.BeginScope(_programRunTag))
                _logger.LogDebug(message);
        }

        public void LogInformation(string message)
        {
            if (!ShouldLog(LogLevel.Information)) return;
            using (_logger.BeginScope(_programRunTag))
                _logger.LogInformation(message);
        }

        public void LogWarning(string message)
        {
            if (!ShouldLog(LogLevel.Warning)) return;
            using (_logger.BeginScope(_programRunTag))
                _logger.LogWarning(message);
        }

        public void LogError(string message, Exception exception)
        {
            if (!ShouldLog(LogLevel.Error)) return;
            using (_logger.BeginScope(_programRunTag))
            {
                if (exception != null)
                    _logger.LogError(exception, message);
                else
                    _logger.LogError(message);
            }
        }

        /// <summary>
        /// Uses the LogLevel order Trace &lt; Debug &lt; Information &lt; Warning &lt; Error &lt;
        /// Critical &lt; None. With Warning, Debug and Information are dropped, and with None
        /// nothing passes.
        /// </summary>
        private bool ShouldLog(LogLevel level) => level >= _minimumLevel;

        private static LogLevel ParseLevel(string level)
        {
            if (string.IsNullOrWhiteSpace(level)) return LogLevel.None;
            // Matching ignores case and surrounding whitespace, so " Warn " gives Warning; any
            // unrecognised text gives None.
            return level.Trim().ToLowerInvariant() switch
            {
                "trace" => LogLevel.Trace,
                "debug" => LogLevel.Debug,
                "information" or "info" => LogLevel.Information,
                "warning" or "warn" => LogLevel.Warning,
                "error" => LogLevel.Error,
                "critical" => LogLevel.Critical,
                "none" => LogLevel.None,
                _ => LogLevel.None
            };
        }

        /// <summary>
        /// A second Dispose does nothing because the scope is cleared after the first call.
        /// </summary>
        public void Dispose()
        {
            _runScope?.Dispose();
            _runScope = null;
        }
    }
}
