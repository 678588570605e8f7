/*
 * Help text block with a required title and body.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileHelpBlockItem
{
    public required string Title { get; init; }

    public required string Body { get; init; }
}
