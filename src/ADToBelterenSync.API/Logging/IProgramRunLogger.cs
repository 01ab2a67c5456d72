namespace ADToBelterenSync.API.Logging;

/// <summary>
/// Logical grouping for one program execution (run, sync session, migration job).
/// Lives for the entire duration of the program run; disposed on exit.
/// </summary>
public interface IProgramRunLogger : IDisposable
{
    void BeginRun();
    void LogDebug(string message);
    void LogInformation(string message);
    void LogWarning(string message);
    /// <summary>
    /// Only errors carry an exception; the other levels take just a message.
    /// </summary>
    void LogError(string message, Exception exception);
}
