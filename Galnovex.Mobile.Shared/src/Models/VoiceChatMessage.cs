/*
 * Chat line from the user or the other side, stamped with local time.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class VoiceChatMessage
{
    public bool IsUser { get; init; }

    public string Text { get; init; } = "";

    public DateTime Timestamp { get; init; } = DateTime.Now;
}
