using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Carga el estado del chip de sincronización del shell compartido
/// (campana y nube junto a Ayuda): proveedor activo, último respaldo y
/// anticipo vigente. Delega en <see cref="LoadBackupsBoard"/> para no
/// duplicar la lectura del hero de respaldos.
/// </summary>
public sealed class LoadShellSyncStatus
{
    /// <summary>
    /// Backup board data is reused for the hero status so this chip and the backups screen read the
    /// same source.
    /// </summary>
    private readonly LoadBackupsBoard _board;
    private readonly ICloudSyncService _cloud;
    private readonly ILedgerUserId _ledgerUserId;

    public LoadShellSyncStatus(
        LoadBackupsBoard board,
        ICloudSyncService cloud,
        ILedgerUserId ledgerUserId)
    {
        _board = board;
        _cloud = cloud;
        _ledgerUserId = ledgerUserId;
    }

    public async Task<ShellSyncStatus> ExecuteAsync(long userId = 0, CancellationToken cancellationToken = default)
    {
        // Zero or negative userId is replaced by the resolved ledger user before reading backups.
        if (userId <= 0)
            userId = await _ledgerUserId.ResolveAsync(cancellationToken).ConfigureAwait(false);

        // Asks the board for successful backups only, with no provider filter.
        var backups = await _board.ExecuteAsync(userId, null, "success", cancellationToken).ConfigureAwait(false);
        var hero = backups.HeroStatus;
        var advisory = _cloud.CurrentAdvisory;

        // The provider name is shown only when a provider is active and its name is neither blank
        // nor "Sin proveedor"; otherwise the title is "Nube".
        string providerTitle = hero.HasActiveProvider
            ? (string.IsNullOrWhiteSpace(hero.ProviderName) || hero.ProviderName == "Sin proveedor"
                ? "Nube"
                : hero.ProviderName!)
            : "Nube";

        string statusLabel = string.IsNullOrWhiteSpace(hero.StatusLabel) ? "Sin conexión" : hero.StatusLabel!;
        string lastSync = string.IsNullOrWhiteSpace(hero.LastSyncHuman) ? "Nunca" : hero.LastSyncHuman!;

        // Ok needs an active provider, tone "ok" and no advisory, so an advisory always clears Ok
        // and sets Warn.
        bool ok = hero.HasActiveProvider && hero.Tone == "ok" && advisory == null;
        bool warn = advisory != null;

        // Example: "Conectado · hace 2 h"; a non-blank advisory message replaces the whole line.
        string metaLine = $"{statusLabel} · {lastSync}";
        if (advisory != null && !string.IsNullOrWhiteSpace(advisory.Message))
            metaLine = advisory.Message;

        return new ShellSyncStatus
        {
            ProviderTitle = providerTitle,
            MetaLine = metaLine,
            Ok = ok,
            Warn = warn,
            HasActiveProvider = hero.HasActiveProvider,
            Advisory = advisory
        };
    }
}

/// <summary>Estado mínimo para pintar la campana de sincronización en el shell.</summary>
public sealed class ShellSyncStatus
{
    /// <summary>Proveedor activo (p. ej. Google Drive) o "Nube" sin proveedor.</summary>
    public string ProviderTitle { get; init; } = "Nube";

    /// <summary>Línea secundaria: conexión y último respaldo, o mensaje de anticipo.</summary>
    public string MetaLine { get; init; } = "Sin conexión · Nunca";

    /// <summary>Verdadero si la conexión está al día y no hay anticipo.</summary>
    public bool Ok { get; init; }

    /// <summary>Verdadero si hay anticipo vigente.</summary>
    public bool Warn { get; init; }

    /// <summary>Verdadero si hay un proveedor de nube configurado.</summary>
    public bool HasActiveProvider { get; init; }

    /// <summary>Anticipo vigente o null.</summary>
    public CloudSyncAdvisory? Advisory { get; init; }
}
