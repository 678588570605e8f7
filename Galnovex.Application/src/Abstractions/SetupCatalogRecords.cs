namespace Galnovex.Application.Abstractions;

/// <summary>A financial origin as stored; IsArchived is true when it has an archive time.</summary>
public sealed record SetupOriginRecord(long Id, string Name, string Type, string Currency, string? Notes, bool IsArchived);

/// <summary>A payment method as stored.</summary>
public sealed record SetupPaymentMethodRecord(long Id, string Name, string? Description, string Type, string Icon, string Color, string Status);

/// <summary>A supplier as stored.</summary>
public sealed record SetupSupplierRecord(long Id, string Name, string Type, string? Phone, string? Email, string? Notes, string Status);

/// <summary>A financial purpose as stored.</summary>
public sealed record SetupPurposeRecord(long Id, string Name, string? Description, string Icon, string Color, string Status);
