/*
 * A menu entry: a required label, an optional icon name and an optional async action that may be
 * null.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileMenuActionItem
{
    public required string Label { get; init; }
    public string? LucideIcon { get; init; }
    public Func<Task>? ExecuteAsync { get; init; }
}
