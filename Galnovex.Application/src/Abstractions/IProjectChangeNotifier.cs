namespace Galnovex.Application.Abstractions;

/// <summary>Raised after project data changes.</summary>
public interface IProjectChangeNotifier
{
    event EventHandler? Changed;
    void NotifyChanged();
}
