/*
 * Passes report content to the CommunityToolkit file saver, which asks the user where to save.
 * Each method returns the saved file path on success and null when the result is unsuccessful.
 * Text is first encoded as UTF-8 and then goes through the byte path. Existing files are streamed
 * from disk rather than read into memory first.
 */
using CommunityToolkit.Maui.Storage;

namespace Galnovex.Mobile.Shared.Infrastructure;

public static class MobileReportSaveHelper
{
    public static async Task<string?> SaveBytesAsync(string fileName, byte[] content, CancellationToken cancellationToken = default)
    {
        using var stream = new MemoryStream(content);
        var result = await FileSaver.Default.SaveAsync(fileName, stream, cancellationToken).ConfigureAwait(false);
        // An unsuccessful save result becomes null rather than an exception, so callers only need
        // a null check.
        return result.IsSuccessful ? result.FilePath : null;
    }

    public static Task<string?> SaveTextAsync(string fileName, string content, bool emitUtf8Bom = true, CancellationToken cancellationToken = default)
    {
        var utf8 = new System.Text.UTF8Encoding(emitUtf8Bom);
        return SaveBytesAsync(fileName, utf8.GetBytes(content), cancellationToken);
    }

    public static async Task<string?> SaveFileAsync(string fileName, string sourcePath, CancellationToken cancellationToken = default)
    {
        // The source stream stays open until the save finishes and is then disposed.
        await using var stream = File.OpenRead(sourcePath);
        var result = await FileSaver.Default.SaveAsync(fileName, stream, cancellationToken).ConfigureAwait(false);
        return result.IsSuccessful ? result.FilePath : null;
    }
}
