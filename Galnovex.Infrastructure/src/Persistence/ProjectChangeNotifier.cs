/*
 * Raises Changed with empty EventArgs on every NotifyChanged call when a handler is subscribed.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Persistence;

public sealed class ProjectChangeNotifier : IProjectChangeNotifier
{
    public event EventHandler? Changed;

    public void NotifyChanged() => Changed?.Invoke(this, EventArgs.Empty);
}
