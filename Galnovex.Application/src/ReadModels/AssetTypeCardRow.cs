/*
 * Declares read-only row shapes for asset types and expense categories, plus the form-field entry
 * listed by an asset type. All properties are init-only with non-null defaults for strings and
 * lists, so readers of an unset row see empty text, placeholder values or empty collections
 * instead of null.
 */
using System.Text.Json.Serialization;

namespace Galnovex.Application.ReadModels;

public sealed class AssetTypeFormField
{
    /// <summary>
    /// The JsonPropertyName attributes make System.Text.Json read and write these three properties
    /// under the lowercase names key, label and placeholder, whatever naming policy the serializer
    /// uses.
    /// </summary>
    [JsonPropertyName("key")] public string Key { get; init; } = "";
    [JsonPropertyName("label")] public string Label { get; init; } = "";
    [JsonPropertyName("placeholder")] public string Placeholder { get; init; } = "";
}

public sealed class AssetTypeCardRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Icon { get; init; } = "layers";
    public string Color { get; init; } = "#6D5DF6";
    public string LegacyKey { get; init; } = "other";
    public bool GeneratesIncome { get; init; }
    public bool IsDepreciable { get; init; }
    public bool IsLiquid { get; init; }
    public string CategoryKey { get; init; } = "others";
    public string CategoryLabel { get; init; } = "Otro";
    public string StatusKey { get; init; } = "active";
    public string StatusLabel { get; init; } = "Activo";
    public bool IsActive { get; init; } = true;
    public bool IncludesInNetWorth { get; init; } = true;
    public int SortOrder { get; init; }
    public int AssetsCount { get; init; }
    /// <summary>
    /// FormFieldsJson and FormFields are independent properties, and nothing in this class keeps
    /// one in step with the other.
    /// </summary>
    public string FormFieldsJson { get; init; } = "";
    public IReadOnlyList<AssetTypeFormField> FormFields { get; init; } = Array.Empty<AssetTypeFormField>();
}

/// <summary>
/// Being a record, two instances compare equal when all properties match, but Subcategories is
/// compared by reference, so rows holding equal but separately built lists are not equal.
/// </summary>
public sealed record ExpenseCategoryCardRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Slug { get; init; } = "";
    public string Nature { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public string Icon { get; init; } = "layers";
    public string StatusKey { get; init; } = "active";
    public string StatusLabel { get; init; } = "Activa";
    public bool IsActive { get; init; } = true;
    public bool IsStandard { get; init; }
    public int SortOrder { get; init; }
    public int SubcategoryCount { get; init; }
    public IReadOnlyList<ExpenseSubcategoryRow> Subcategories { get; init; } = Array.Empty<ExpenseSubcategoryRow>();
}

public sealed class ExpenseSubcategoryRow
{
    public long Id { get; init; }
    public long CategoryId { get; init; }
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Slug { get; init; } = "";
    public string StatusKey { get; init; } = "active";
    public string StatusLabel { get; init; } = "Active";
    public bool IsStandard { get; init; }
    public int SortOrder { get; init; }
}
