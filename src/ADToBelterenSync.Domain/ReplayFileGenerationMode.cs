namespace ADToBelterenSync.Domain;

public enum ReplayFileGenerationMode
{
    GenerateFileAlways,
    GenerateFileOnly,
    GenerateFileErrorOnly,
    /// <summary>
    /// Alias with the same value (2) as GenerateFileErrorOnly, so later members continue from 3.
    /// </summary>
    OnError = GenerateFileErrorOnly,
    DynamicGeneration,
    ReplayUnchanged,
    ReplayIfChanged,
    ReplayOnly
}
