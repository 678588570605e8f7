namespace Galnovex.Application.Abstractions;

/// <summary>Where the app keeps its data folder, database file and logs on this device.</summary>
public interface IAppDataPaths
{
    string RootDirectory { get; }
    string DatabasePath { get; }
    string LogsDirectory { get; }
    bool DatabaseExists { get; }
    string DatabaseSourceLabel { get; }
    void EnsureDatabaseFile();
}
