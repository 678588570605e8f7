/*
 * Declares create, read, update and delete operations for four per-user catalogs: financial
 * origins, payment methods, suppliers and financial purposes. Each create returns the new id, each
 * getter returns a nullable record, and every call is scoped by user id. Origins are archived and
 * restored; payment methods and purposes have a status setter; suppliers carry status only through
 * create and update. Payment methods, suppliers and purposes also have a name-only update.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>Setup catalogs: financial origins, payment methods, suppliers and financial purposes.</summary>
public interface ISetupCatalogStore
{
    /// <summary>
    /// Create and update share the same defaults, type "other" and currency "COP", so an omitted
    /// argument is sent as those values rather than left out.
    /// </summary>
    Task<long> CreateFinancialOriginAsync(long userId, string name, string type = "other", string currency = "COP", string? notes = null, CancellationToken ct = default);
    /// <summary>
    /// Payment methods default to type "other", icon "credit-card", colour "#6366F1" and status
    /// "active", and the update overload repeats these defaults.
    /// </summary>
    Task<long> CreatePaymentMethodAsync(long userId, string name, string type = "other", string icon = "credit-card", string color = "#6366F1", string? description = null, string status = "active", CancellationToken ct = default);
    /// <summary>
    /// Suppliers default to type "company" and status "active", with phone, email and notes null.
    /// </summary>
    Task<long> CreateSupplierAsync(long userId, string name, string type = "company", string status = "active", string? phone = null, string? email = null, string? notes = null, CancellationToken ct = default);
    /// <summary>
    /// Purposes default to icon "target", colour "#0EA5E9" and status "active".
    /// </summary>
    Task<long> CreateFinancialPurposeAsync(long userId, string name, string icon = "target", string color = "#0EA5E9", string status = "active", string? description = null, CancellationToken ct = default);
    Task UpdateFinancialOriginAsync(long userId, long id, string name, string type = "other", string currency = "COP", string? notes = null, CancellationToken ct = default);
    Task ArchiveFinancialOriginAsync(long userId, long id, CancellationToken ct = default);
    Task RestoreFinancialOriginAsync(long userId, long id, CancellationToken ct = default);
    Task DeleteFinancialOriginAsync(long userId, long id, CancellationToken ct = default);
    Task<SetupOriginRecord?> GetFinancialOriginAsync(long userId, long id, CancellationToken ct = default);
    Task UpdatePaymentMethodAsync(long userId, long id, string name, string type = "other", string icon = "credit-card", string color = "#6366F1", string? description = null, string status = "active", CancellationToken ct = default);
    Task UpdatePaymentMethodNameAsync(long userId, long id, string name, CancellationToken ct = default);
    Task SetPaymentMethodStatusAsync(long userId, long id, string status, CancellationToken ct = default);
    Task DeletePaymentMethodAsync(long userId, long id, CancellationToken ct = default);
    Task<SetupPaymentMethodRecord?> GetPaymentMethodAsync(long userId, long id, CancellationToken ct = default);
    Task UpdateSupplierAsync(long userId, long id, string name, string type = "company", string status = "active", string? phone = null, string? email = null, string? notes = null, CancellationToken ct = default);
    Task UpdateSupplierNameAsync(long userId, long id, string name, CancellationToken ct = default);
    Task DeleteSupplierAsync(long userId, long id, CancellationToken ct = default);
    Task<SetupSupplierRecord?> GetSupplierAsync(long userId, long id, CancellationToken ct = default);
    Task UpdateFinancialPurposeAsync(long userId, long id, string name, string icon = "target", string color = "#0EA5E9", string status = "active", string? description = null, CancellationToken ct = default);
    Task UpdateFinancialPurposeNameAsync(long userId, long id, string name, CancellationToken ct = default);
    Task SetFinancialPurposeStatusAsync(long userId, long id, string status, CancellationToken ct = default);
    Task DeleteFinancialPurposeAsync(long userId, long id, CancellationToken ct = default);
    Task<SetupPurposeRecord?> GetFinancialPurposeAsync(long userId, long id, CancellationToken ct = default);
}
