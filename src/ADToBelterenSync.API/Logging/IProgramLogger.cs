/*
 * Logging contract for info, warning and error messages; Flush returns a list of strings.
 */
namespace ADToBelterenSync.API.Logging
{
    /// <summary>
    /// Defines application-wide logging
    /// </summary>
    public interface IProgramLogger
    {
        IList<string> Flush();
        void Info(string message);
        void Error(string message);
        void Warn(string message);
    }
}
