/*
 * Builds the read models for two list screens in the SQLite module list store. A nested mapper
 * attaches preloaded subcategory lists to expense category cards. The asset types list resolves
 * the current user and then reads that user's non-deleted asset types into cards. It computes
 * three KPIs from those cards and also projects them into generic rows. If the detailed query or
 * reading its rows throws, a simpler query feeds a plain shell list instead.
 */
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Returns a copy of a category card with its subcategories attached, looked up by category id
    /// in a dictionary filled by the caller.
    /// </summary>
    private sealed class CategorySubcategoryMapper
    {
        /// <summary>
        /// Must be assigned before WithSubcategories is called, because the constructor leaves it
        /// unset and both lookups dereference it.
        /// </summary>
        public Dictionary<long, IReadOnlyList<ExpenseSubcategoryRow>> byCat;

        public CategorySubcategoryMapper()
        {
        }

        internal ExpenseCategoryCardRow WithSubcategories(ExpenseCategoryCardRow cat)
        {
            // Only the listed properties are carried over, so any other property of the incoming
            // card keeps its default on the copy.
            ExpenseCategoryCardRow card = new ExpenseCategoryCardRow
            {
                Id = cat.Id,
                Name = cat.Name,
                Description = cat.Description,
                Slug = cat.Slug,
                Nature = cat.Nature,
                Color = cat.Color,
                Icon = cat.Icon,
                StatusKey = cat.StatusKey,
                StatusLabel = cat.StatusLabel,
                IsActive = cat.IsActive,
                IsStandard = cat.IsStandard,
                SortOrder = cat.SortOrder
            };
            ExpenseCategoryCardRow target = card;
            IReadOnlyList<ExpenseSubcategoryRow> found;
            IReadOnlyList<ExpenseSubcategoryRow> counted;
            IReadOnlyList<ExpenseSubcategoryRow> chosen;
            // A category with no dictionary entry gets a shared empty list rather than null.
            if (!byCat.TryGetValue(cat.Id, out found))
            {
                IReadOnlyList<ExpenseSubcategoryRow> empty = Array.Empty<ExpenseSubcategoryRow>();
                chosen = empty;
            }
            else
            {
                chosen = found;
            }

            // The count repeats the lookup, so it always matches the list: three rows stored for
            // id 7 give SubcategoryCount 3, and a missing id gives 0.
            return target with { Subcategories = chosen, SubcategoryCount = (byCat.TryGetValue(cat.Id, out counted) ? counted.Count : 0) };
        }
    }

    /// <summary>
    /// On success it returns up to 200 type cards with KPIs and two actions. On any failure it
    /// returns a shell list of up to 100 rows with only the create action.
    /// </summary>
    private static async Task<ModuleListReadModel> GetAssetTypesListAsync(SqliteConnection c, CancellationToken ct)
    {
        long userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(continueOnCapturedContext: false);
        List<AssetTypeCardRow> cards = new List<AssetTypeCardRow>();
        bool useFallback = false;
        try
        {
            await using SqliteCommand cmd = c.CreateCommand();
            // The columns are COALESCEd so every read below sees a value, and the subquery counts
            // every asset row pointing at the type. Rows are sorted by sort_order and then by
            // name.
            cmd.CommandText = "SELECT t.id,\n       COALESCE(t.name,''),\n       COALESCE(t.description,''),\n       COALESCE(t.icon,'layers'),\n       COALESCE(t.color,'#6D5DF6'),\n       COALESCE(t.category,'others'),\n       COALESCE(t.status,'active'),\n       COALESCE(t.generates_income,0),\n       COALESCE(t.includes_in_net_worth,1),\n       COALESCE(t.is_depreciable,0),\n       COALESCE(t.is_liquid,0),\n       COALESCE(t.sort_order,0),\n       COALESCE((SELECT COUNT(*) FROM assets a WHERE a.asset_type_id = t.id),0),\n       COALESCE(t.legacy_key,''),\n       COALESCE(t.form_fields,'')\nFROM asset_types t\nWHERE t.user_id = $u AND t.deleted_at IS NULL\nORDER BY COALESCE(t.sort_order,0), t.name ASC\nLIMIT 200;";
            cmd.Parameters.AddWithValue("$u", userId);
            await using SqliteDataReader reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // Column 5 is normalized twice with the same arguments, once for CategoryKey and
                // once to look up the label returned as Item1.
                string catRaw = reader.GetValue(5)?.ToString() ?? "others";
                // Lowercasing makes the status checks case-insensitive, so "ACTIVO" becomes
                // "activo" and counts as active. Any status other than active or activo is labeled
                // Archivado.
                string status = (reader.GetValue(6)?.ToString() ?? "active").ToLowerInvariant();
                var category = AssetCategoryMeta(NormalizeAssetCategory(catRaw, catRaw));
                cards.Add(new AssetTypeCardRow
                {
                    Id = Convert.ToInt64(reader.GetValue(0)),
                    Name = reader.GetValue(1)?.ToString() ?? "",
                    Description = reader.GetValue(2)?.ToString() ?? "",
                    Icon = reader.GetValue(3)?.ToString() ?? "layers",
                    Color = reader.GetValue(4)?.ToString() ?? "#6D5DF6",
                    CategoryKey = NormalizeAssetCategory(catRaw, catRaw),
                    CategoryLabel = category.Item1,
                    StatusKey = status,
                    StatusLabel = ((status == "active" || status == "activo") ? "Activo" : "Archivado"),
                    IsActive = (status == "active" || status == "activo"),
                    GeneratesIncome = (Convert.ToInt32(reader.GetValue(7)) != 0),
                    IncludesInNetWorth = (Convert.ToInt32(reader.GetValue(8)) != 0),
                    IsDepreciable = (Convert.ToInt32(reader.GetValue(9)) != 0),
                    IsLiquid = (Convert.ToInt32(reader.GetValue(10)) != 0),
                    SortOrder = Convert.ToInt32(reader.GetValue(11)),
                    AssetsCount = Convert.ToInt32(reader.GetValue(12)),
                    LegacyKey = reader.GetValue(13)?.ToString() ?? "other",
                    FormFieldsJson = reader.GetValue(14)?.ToString() ?? "",
                    FormFields = ParseAssetTypeFormFields(reader.GetValue(14)?.ToString())
                });
            }
        }
        catch
        {
            // The exception is swallowed, and any cards read before it are ignored because the
            // fallback branch returns early.
            useFallback = true;
        }

        if (useFallback)
        {
            // The fallback query keeps the user_id and deleted_at filters and has a limit of 100.
            // Its constant columns fill the six-column row shape that QueryRowsAsync expects.
            IReadOnlyList<ModuleListRow> rows = await QueryRowsAsync(c, "    SELECT id, name, COALESCE(category,''), '', 0, ''\nFROM asset_types WHERE user_id = $u AND deleted_at IS NULL ORDER BY name ASC LIMIT 100;", ct, userId);
            return ShellList("Tipos de Activos", "Catálogo de tipos de activo.", rows, new ModuleAction
            {
                Id = "create",
                Label = "Crear tipo",
                IsPrimary = true
            });
        }

        // Example: five cards with three active give Kpi1 = 3 and Kpi3 = 2. Kpi2 sums linked
        // assets across all five cards, archived ones included.
        int active = cards.Count((AssetTypeCardRow x) => x.IsActive);
        int archived = cards.Count - active;
        int linked = cards.Sum((AssetTypeCardRow x) => x.AssetsCount);
        return new ModuleListReadModel
        {
            Title = "Tipos de Activos",
            Subtitle = "Administra tu catálogo personal de tipos patrimoniales para el módulo Patrimonio.",
            Eyebrow = "Configuración · Patrimonio",
            Kpi1Label = "Tipos activos",
            Kpi1 = active.ToString("0"),
            Kpi1Hint = "Disponibles al agregar activos",
            Kpi2Label = "Activos asociados",
            Kpi2 = linked.ToString("0"),
            Kpi2Hint = "Clasificados con este catálogo",
            Kpi3Label = "Archivados",
            Kpi3 = archived.ToString("0"),
            Kpi3Hint = "Ocultos de nuevas selecciones",
            AssetTypeCards = cards,
            Rows = cards.Select((AssetTypeCardRow x) => new ModuleListRow
            {
                Id = x.Id,
                Primary = x.Name,
                Secondary = x.CategoryLabel,
                Tertiary = x.StatusLabel,
                Amount = x.AssetsCount
            }).ToList(),
            Actions = new ModuleAction[2]
            {
                new ModuleAction
                {
                    // This secondary action appears only on the full list and not on the fallback
                    // shell list.
                    Id = "archived",
                    Label = "Ver archivados"
                },
                new ModuleAction
                {
                    Id = "create",
                    Label = "Crear tipo",
                    IsPrimary = true
                }
            }
        };
    }
}
