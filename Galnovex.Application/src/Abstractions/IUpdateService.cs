namespace Galnovex.Application.Abstractions;

/// <summary>
/// Puerto para actualizaciones automáticas de la app. El servicio decide cuándo
/// verificar, cuándo ofrecer y cuándo continuar usando la versión actual.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Indica si existe un feed configurado para esta plataforma.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>URL base completa (con esquema y host) sobre la que se construyen las rutas del feed.</summary>
    string FeedBaseUrl { get; }

    /// <summary>
    /// Result of the most recent feed check. LastCheckedAt stays null until the first check, and
    /// ShouldPrompt takes a result to decide whether to invite an update.
    /// </summary>
    AppUpdateCheckResult? LastResult { get; }

    /// <summary>Momento de la última verificación; null si aún no se ha consultado el feed.</summary>
    DateTimeOffset? LastCheckedAt { get; }

    /// <summary>
    /// Consulta el feed y compara el manifest con la versión actual.
    /// </summary>
    Task<AppUpdateCheckResult> CheckForUpdatesAsync(bool userInitiated = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Indica si conviene mostrar al usuario la invitación a actualizar para este
    /// resultado.
    /// </summary>
    bool ShouldPrompt(AppUpdateCheckResult result);

    /// <summary>Marca la versión optional ofrecida como descartada para no repetir la invitación.</summary>
    Task DismissOptionalUpdateAsync(CancellationToken cancellationToken = default);
}
