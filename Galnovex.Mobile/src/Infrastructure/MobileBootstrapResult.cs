namespace Galnovex.Mobile.Infrastructure;

/// <summary>Resultado del arranque local: origen de la base de datos o mensaje de error.</summary>
public sealed class MobileBootstrapResult
{
    /// <summary>
    /// On failure DatabaseSource stays empty and ErrorMessage carries the exception text.
    /// </summary>
    public bool Success { get; init; }
    public string DatabaseSource { get; init; } = "";
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Success always has a null ErrorMessage.
    /// </summary>
    public static MobileBootstrapResult Ok(string databaseSource) =>
        new() { Success = true, DatabaseSource = databaseSource };

    public static MobileBootstrapResult Fail(string message) =>
        new() { Success = false, ErrorMessage = message };
}
