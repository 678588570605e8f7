/*
 * Wraps ISetupCatalogStore for four setup catalogs: financial origins, payment methods, suppliers
 * and financial purposes. Reads pass straight to the store. Every create, update, archive,
 * restore, status change and delete trims the name where one is given, awaits the store and then
 * raises Events.InitialSetupChanged so listeners can reload. Public methods take the id first and
 * default userId to 1, while the store receives userId before id.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

public sealed class SaveSetupCatalog
{
    private readonly ISetupCatalogStore _store;
    public SaveSetupCatalog(ISetupCatalogStore store) => _store = store;

    /// <summary>
    /// No notification on reads; the result is whatever the store returns for that user and id.
    /// </summary>
    public Task<SetupOriginRecord> GetFinancialOriginAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
        => _store.GetFinancialOriginAsync(userId, id, cancellationToken);

    /// <summary>
    /// A null name throws on Trim before the store is called. Only the name is trimmed: type,
    /// currency and notes pass unchanged, and the new id from the store is returned.
    /// </summary>
    public async Task<long> CreateFinancialOriginAsync(string name, string type = "other", string currency = "COP", string? notes = null, long userId = 1, CancellationToken cancellationToken = default)
    {
        var id = await _store.CreateFinancialOriginAsync(userId, name.Trim(), type, currency, notes, cancellationToken).ConfigureAwait(false);
        // Notify runs only after the store call completes, so a store exception leaves listeners
        // unnotified.
        Events.InitialSetupChanged.Notify();
        return id;
    }

    /// <summary>
    /// Omitted optional arguments send their defaults ("other", "COP" and null notes) rather than
    /// the record's current values.
    /// </summary>
    public async Task UpdateFinancialOriginAsync(long id, string name, string type = "other", string currency = "COP", string? notes = null, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdateFinancialOriginAsync(userId, id, name.Trim(), type, currency, notes, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Archive and restore send only user and id to the store, then notify.
    /// </summary>
    public async Task ArchiveFinancialOriginAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.ArchiveFinancialOriginAsync(userId, id, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    public async Task RestoreFinancialOriginAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.RestoreFinancialOriginAsync(userId, id, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Deletion is a separate store call from archiving; the change event is the same.
    /// </summary>
    public async Task DeleteFinancialOriginAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.DeleteFinancialOriginAsync(userId, id, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Same read pass-through as for origins, with the store's userId-then-id order.
    /// </summary>
    public Task<SetupPaymentMethodRecord> GetPaymentMethodAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
        => _store.GetPaymentMethodAsync(userId, id, cancellationToken);

    /// <summary>
    /// New payment methods default to type other, the credit-card icon, color #6366F1 and status
    /// active.
    /// </summary>
    public async Task<long> CreatePaymentMethodAsync(string name, string type = "other", string icon = "credit-card", string color = "#6366F1", string? description = null, string status = "active", long userId = 1, CancellationToken cancellationToken = default)
    {
        var id = await _store.CreatePaymentMethodAsync(userId, name.Trim(), type, icon, color, description, status, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
        return id;
    }

    /// <summary>
    /// As with origins, any omitted field is sent as its default, including status active.
    /// </summary>
    public async Task UpdatePaymentMethodAsync(long id, string name, string type = "other", string icon = "credit-card", string color = "#6366F1", string? description = null, string status = "active", long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdatePaymentMethodAsync(userId, id, name.Trim(), type, icon, color, description, status, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Sends only the trimmed name, so the other fields are not part of this call.
    /// </summary>
    public async Task UpdatePaymentMethodNameAsync(long id, string name, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdatePaymentMethodNameAsync(userId, id, name.Trim(), cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Status is passed as given, untrimmed and not checked against known values.
    /// </summary>
    public async Task SetPaymentMethodStatusAsync(long id, string status, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.SetPaymentMethodStatusAsync(userId, id, status, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    public async Task DeletePaymentMethodAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.DeletePaymentMethodAsync(userId, id, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    public Task<SetupSupplierRecord> GetSupplierAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
        => _store.GetSupplierAsync(userId, id, cancellationToken);

    /// <summary>
    /// Only the name is trimmed; phone, email and notes go to the store exactly as passed.
    /// </summary>
    public async Task<long> CreateSupplierAsync(string name, string type = "company", string status = "active", string? phone = null, string? email = null, string? notes = null, long userId = 1, CancellationToken cancellationToken = default)
    {
        var id = await _store.CreateSupplierAsync(userId, name.Trim(), type, status, phone, email, notes, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
        return id;
    }

    /// <summary>
    /// Omitted type and status are sent as company and active, and omitted phone, email and notes
    /// as null.
    /// </summary>
    public async Task UpdateSupplierAsync(long id, string name, string type = "company", string status = "active", string? phone = null, string? email = null, string? notes = null, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdateSupplierAsync(userId, id, name.Trim(), type, status, phone, email, notes, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Rename-only path: the store gets user, id and the trimmed name.
    /// </summary>
    public async Task UpdateSupplierNameAsync(long id, string name, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdateSupplierNameAsync(userId, id, name.Trim(), cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Removes the supplier through the store, then raises the change event.
    /// </summary>
    public async Task DeleteSupplierAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.DeleteSupplierAsync(userId, id, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    public Task<SetupPurposeRecord> GetFinancialPurposeAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
        => _store.GetFinancialPurposeAsync(userId, id, cancellationToken);

    /// <summary>
    /// Purposes default to the target icon, color #0EA5E9, status active and no description.
    /// </summary>
    public async Task<long> CreateFinancialPurposeAsync(string name, string icon = "target", string color = "#0EA5E9", string status = "active", string? description = null, long userId = 1, CancellationToken cancellationToken = default)
    {
        var id = await _store.CreateFinancialPurposeAsync(userId, name.Trim(), icon, color, status, description, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
        return id;
    }

    /// <summary>
    /// A full update with omitted arguments resends these defaults.
    /// </summary>
    public async Task UpdateFinancialPurposeAsync(long id, string name, string icon = "target", string color = "#0EA5E9", string status = "active", string? description = null, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdateFinancialPurposeAsync(userId, id, name.Trim(), icon, color, status, description, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Only the trimmed name reaches the store here.
    /// </summary>
    public async Task UpdateFinancialPurposeNameAsync(long id, string name, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.UpdateFinancialPurposeNameAsync(userId, id, name.Trim(), cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// The status string reaches the store unchanged.
    /// </summary>
    public async Task SetFinancialPurposeStatusAsync(long id, string status, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.SetFinancialPurposeStatusAsync(userId, id, status, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }

    /// <summary>
    /// Deletes the purpose, then notifies.
    /// </summary>
    public async Task DeleteFinancialPurposeAsync(long id, long userId = 1, CancellationToken cancellationToken = default)
    {
        await _store.DeleteFinancialPurposeAsync(userId, id, cancellationToken).ConfigureAwait(false);
        Events.InitialSetupChanged.Notify();
    }
}
