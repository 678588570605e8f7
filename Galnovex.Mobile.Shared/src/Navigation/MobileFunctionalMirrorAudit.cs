/*
 * Holds a fixed, in-memory table that compares each desktop screen with its mobile counterpart,
 * keyed by the desktop route name. The table is built once in a static array and is only read
 * afterwards. Callers can enumerate every row, look one up by route, or get totals per status.
 * Nothing writes to the table at runtime, so its contents change only when the row list in this
 * class is edited.
 */
namespace Galnovex.Mobile.Shared.Navigation;

/// <summary>Referencia programática del barrido paridad Desktop ⇄ Móvil.</summary>
public static class MobileFunctionalMirrorAudit
{
    /// <summary>
    /// Classifies how far the mobile side matches a desktop module. The explicit values make Parity
    /// equal zero, so default(MirrorStatus) reads as Parity rather than an unset state.
    /// </summary>
    public enum MirrorStatus
    {
        Parity = 0,
        Gap = 1,
        Error = 2
    }

    /// <summary>
    /// One audit row. As a positional record it compares by value, so two rows with identical text
    /// and status are equal. GapNote holds "—" when a row records no remaining difference.
    /// </summary>
    public sealed record Entry(
        string Module,
        string DesktopRoute,
        MirrorStatus Status,
        string DesktopSummary,
        string MobileSummary,
        string GapNote);

    /// <summary>
    /// Exposes the same array as a read-only list. Because this is an expression-bodied property,
    /// Rows is read at call time and is already initialized even though it is declared further
    /// down.
    /// </summary>
    public static IReadOnlyList<Entry> All => Rows;

    /// <summary>
    /// Row order matters for lookups. "backups" appears twice, first for local backups and then for
    /// cloud sync, and FindByDesktopRoute returns whichever comes first. Every row is currently
    /// marked Parity, including rows whose GapNote still lists unported features.
    /// </summary>
    private static readonly Entry[] Rows =
    [
        new("Gastos", "expenses", MirrorStatus.Parity,
            "CRUD + filtros cat/status + suppliers + adjunto + marcar pagado",
            "C/U/D; filtros cat/estado; ActionSheet marcar pagado; proveedores + AttachmentPath",
            "Control center recurrentes/agenda Desktop no portado (UX móvil lista unificada)"),

        new("Ingresos", "incomes", MirrorStatus.Parity,
            "CRUD + Duplicate + filtros fuente/tipo + Export CSV",
            "C/U/D; ActionSheet Duplicar; filtros fuente/tipo; Export CSV compartido",
            "Control center Desktop (KPIs/donut) no portado (UX móvil lista unificada)"),

        new("Movimientos", "movements", MirrorStatus.Parity, "Ingresos + Gastos + bóvedas", "Lista unificada; edit; delete swipe; filtros All/Income/Expense/Transfer", "—"),
        new("Deudas", "debts", MirrorStatus.Parity, "Lista + C/U + pago; search", "MobileDebtsPage + form + payment", "Export stub Desktop no portado"),
        new("Fondos", "funds", MirrorStatus.Parity, "SaveCapitalFund + Archive/Restore/Delete", "Tab Fondos + form; Edit/Archive/Restore/Delete", "Create vía Acciones; ver archivados limitado"),
        new("Asignaciones / Capital", "capital", MirrorStatus.Parity, "CapitalPage + AssignCapital", "MobileCapitalModule + AssignCapital", "—"),
        new("Catálogos setup", "financial-origins", MirrorStatus.Parity, "Forms ricos + Duplicate (orígenes); payment/supplier/purpose CRUD", "Form setup create/edit + Duplicate orígenes; board archive/delete", "Subcategoría create por prompt (sin form edit)"),
        new("Fuentes de ingreso", "income-sources", MirrorStatus.Parity, "Register/UpdateIncomeSource + color/icono + Duplicate", "Form create/edit color/icono/desc; Duplicate; archive/delete", "—"),
        new("Categorías", "expense-categories", MirrorStatus.Parity, "SaveExpenseCatalog completo + Duplicate/Move + subcategoría form", "Form create/edit; Duplicate/Move; subcategoría create; archive/delete", "Subcategoría create por prompt (sin form edit)"),
        new("Bóvedas", "money-vaults", MirrorStatus.Parity, "SaveMoneyVault + movimiento + archive/delete", "Form + movimiento + ModuleBoard", "Filtro archivados UX menor"),
        new("Backups locales", "backups", MirrorStatus.Parity, "Create/Restore/Validate/Delete", "MobileBackups mismos UCs", "—"),
        new("Sync cloud", "backups", MirrorStatus.Parity, "OAuth Google/OneDrive + SyncNow + restore remoto", "MobileBackups + ICloudSyncService (P0)", "Validar OAuth en runtime"),
        new("Objetivos", "goals", MirrorStatus.Parity, "SaveGoal CRUD + Archive/Restore + contribute", "Lista + form + contribute; archive/delete/edit", "Lista no muestra archivados"),
        new("Patrimonio / Assets", "assets", MirrorStatus.Parity, "SaveAsset + archive/delete + filtros/search", "ModuleBoard + AssetForm + filtros categoría/archivados", "Search/sort Desktop no portados"),
        new("Hábitos", "habits", MirrorStatus.Parity, "Toggle + SaveHabit Archive/Restore/Delete", "Lista toggle; ver archivados; Restore; form Archive/Restore/Delete", "Search lista Desktop no portado"),
        new("Diario", "journal", MirrorStatus.Parity, "Upsert/Delete/CreateTag + filtros + adjuntos", "Form Upsert/Delete/CreateTag + adjuntos; filtros mood/tag/sección", "Favorito/link morph Desktop no portados"),
        new("Proyectos", "projects", MirrorStatus.Parity, "Lista + workspace + payments", "Filtros + form + UpdateProjectPayment", "Profundidad archive/delete a validar"),
        new("Reportes", "reports", MirrorStatus.Parity, "LoadExecutiveReport + Export PDF/CSV/Excel", "ModuleBoard + Share", "Extras email Desktop no críticos"),
        new("Diagnóstico", "diagnosis", MirrorStatus.Parity, "Load + Recalculate + Export HTML", "Mismos UCs", "RebuildBalances Desktop opcional"),
        new("Consultar al CEO", "ceo", MirrorStatus.Parity, "Analyze + Accept/Dismiss", "AnalyzeCeo + Accept/Dismiss", "—"),
        new("Pasivos", "liabilities", MirrorStatus.Parity, "LoadModuleList + filter/search + Export CSV", "ModuleBoard + export CSV compartido (P0)", "—"),
        new("Tipos de activos", "asset-types", MirrorStatus.Parity, "SaveAssetType CRUD + archive/delete", "ModuleBoard CanManage (P0)", "—"),
        new("Account / Moneda / Apariencia", "account", MirrorStatus.Parity, "Account + Currency + ManualExchangeRate + Appearance", "Account + Currency save/refresh + SaveManualExchangeRate + Appearance", "—"),
        new("Settings / Help", "settings", MirrorStatus.Parity, "SettingsMaster + HelpCenter", "ModuleBoard settings/help", "—"),
        new("Ruta asset-items", "asset-items", MirrorStatus.Parity, "Sidebar alias → AssetsPage", "Alias ModuleBoard assets (P0)", "—"),
        new("Ruta categories", "categories", MirrorStatus.Parity, "Sidebar Patrimonio → CategoriesPage", "Alias expense-categories (P0)", "—"),
    ];

    /// <summary>
    /// Returns the first row whose route matches ignoring case, so "Goals" finds the "goals" row.
    /// It returns null when nothing matches, including for a null argument, because no row has a
    /// null route. For "backups" it returns the local-backups row, so the cloud-sync row cannot be
    /// reached by route.
    /// </summary>
    public static Entry? FindByDesktopRoute(string desktopRoute) =>
        Rows.FirstOrDefault(r => string.Equals(r.DesktopRoute, desktopRoute, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Makes one pass over the rows per status. With the current 26 rows this yields (26, 26, 0,
    /// 0). A status cast from an undefined number would count toward Total but toward none of the
    /// three buckets, so the parts would not add up to Total.
    /// </summary>
    public static (int Total, int Parity, int Gap, int Error) Counts() =>
    (
        Rows.Length,
        Rows.Count(r => r.Status == MirrorStatus.Parity),
        Rows.Count(r => r.Status == MirrorStatus.Gap),
        Rows.Count(r => r.Status == MirrorStatus.Error)
    );
}
