/*
 * Init-only row of preformatted text labels plus a numeric Id and a CanAssign flag; it holds no
 * formatting or parsing logic of its own.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobilePendingUtilityItem
{
    public long Id { get; init; }
    public required string Origin { get; init; }
    public required string BusinessUnit { get; init; }
    public required string DateLabel { get; init; }
    public required string NetLabel { get; init; }
    public required string PendingLabel { get; init; }
    public required string StatusLabel { get; init; }
    public bool CanAssign { get; init; }
}
