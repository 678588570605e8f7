/*
 * Supplies the onboarding wizard's text and option tables. Title, Lead and Why turn a step number
 * into a localization key and pick a Spanish fallback from a switch, then hand both to
 * GalnovexLocale.T. HelpKeyForStep maps steps to keys of HelpTopics. SuggestedCurrency searches
 * Countries, and every currency it can return also appears in Currencies.
 */
using System.Linq;
using Galnovex.Application.ReadModels;
using Galnovex.Application.Localization;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Holds no mutable state. Every member is static, and the shared lists and dictionary are exposed
/// only through read-only interfaces.
/// </summary>
public static class OnboardingWizardCopy
{
    /// <summary>
    /// Títulos y descripciones del onboarding. Se resuelven al idioma del
    /// catálogo activo (<see cref="GalnovexLocale"/>) por clave, con el español como
    /// respaldo.
    /// </summary>
    public static string Title(int step)
    {
        // For step 4 the key is "onboarding.title.4", paired with the fallback "Configurar fuentes
        // de ingreso".
        string key = $"onboarding.title.{step}";
        // Steps outside 1 to 12, such as 0 or 13, still build a key but get an empty fallback.
        string fallback = step switch
        {
            1 => "Bienvenido a Galnovex365",
            2 => "¿Cómo funciona Galnovex365?",
            3 => "Configurar perfil",
            4 => "Configurar fuentes de ingreso",
            5 => "Configurar fondos",
            6 => "Distribución automática",
            7 => "Registrar deudas",
            8 => "Registrar patrimonio",
            9 => "Crear objetivos financieros",
            10 => "Gastos recurrentes",
            11 => "Copias de seguridad",
            12 => "¡Todo listo!",
            _ => ""
        };
        // The lookup runs on each call, so a title requested after the active catalog changes is
        // resolved against the new catalog.
        return GalnovexLocale.T(key, fallback);
    }

    /// <summary>
    /// Uses the same scheme as Title with the "onboarding.lead." prefix, and its fallbacks cover
    /// the same twelve steps.
    /// </summary>
    public static string Lead(int step)
    {
        string key = $"onboarding.lead.{step}";
        string fallback = step switch
        {
            1 => "Galnovex365 te ayudará a controlar tu dinero, alcanzar tus objetivos financieros y aumentar tu patrimonio.",
            2 => "Cada ingreso se distribuye a fondos; desde ahí pagas gastos, reduces deudas y construyes patrimonio.",
            3 => "Tu perfil define cómo se muestran montos, fechas y reportes en toda la aplicación.",
            4 => "Las fuentes de ingreso representan de dónde proviene tu dinero.",
            5 => "Los fondos representan el destino del dinero: gastos, deudas, emergencias, inversiones…",
            6 => "Cada vez que registres un ingreso, Galnovex365 distribuirá automáticamente el dinero entre los fondos.",
            7 => "Registrar tus deudas permite calcular tu patrimonio neto y planear cómo reducirlas.",
            8 => "Registra los bienes y activos que ya posees para ver tu patrimonio real.",
            9 => "Los objetivos conectan tu dinero con metas concretas: vehículo, vivienda, viaje, negocio…",
            10 => "Los gastos fijos (Internet, arriendo, servicios) se proyectan automáticamente.",
            11 => "Galnovex365 funciona 100% en tu computador. La nube solo respalda y sincroniza entre equipos.",
            12 => "Revisa el resumen y entra al Dashboard. Podrás editar todo más adelante en Ajustes.",
            _ => ""
        };
        return GalnovexLocale.T(key, fallback);
    }

    /// <summary>
    /// Only steps 3 to 11 have fallback text, so the welcome, explanation and summary steps (1, 2
    /// and 12) get an empty fallback.
    /// </summary>
    public static string Why(int step)
    {
        string key = $"onboarding.why.{step}";
        string fallback = step switch
        {
            3 => "Sin país y moneda, los reportes y conversiones no pueden mostrarse correctamente.",
            4 => "Así sabrás qué porcentaje de tu capital viene de salario, freelance o negocio.",
            5 => "Separar el dinero por destino evita mezclar gastos del mes con ahorro o deudas.",
            6 => "Si no suma 100%, el sistema no sabrá dónde poner cada peso de un ingreso nuevo.",
            7 => "El patrimonio neto = activos − deudas. Sin deudas registradas, el diagnóstico es incompleto.",
            8 => "Vehículos, efectivo e inversiones alimentan tu foto real de patrimonio.",
            9 => "Una meta con monto y fecha convierte el ahorro en un plan medible.",
            10 => "Los fijos comprometen liquidez futura; proyectarlos evita sorpresas en el Dashboard.",
            11 => "Opcional. Puedes omitirlo y configurar backups después sin perder datos locales.",
            _ => ""
        };
        return GalnovexLocale.T(key, fallback);
    }

    /// <summary>
    /// Covers the same steps 3 to 11 as Why. Each returned key names an entry of HelpTopics, and
    /// every other step gets null.
    /// </summary>
    public static string? HelpKeyForStep(int step) => step switch
    {
        3 => "profile",
        4 => "sources",
        5 => "funds",
        6 => "distribution",
        7 => "debts",
        8 => "patrimony",
        9 => "goals",
        10 => "expenses",
        11 => "backup",
        _ => null
    };

    /// <summary>
    /// Matches Code with ordinal, case-sensitive equality: "CO" gives "COP" and "EC" gives "USD"
    /// from its row. "co", null or an unlisted code such as "BR" find no row and also end at "USD".
    /// </summary>
    public static string SuggestedCurrency(string countryCode)
        => Countries.FirstOrDefault(c => c.Code == countryCode)?.Currency ?? "USD";

    /// <summary>
    /// Unknown values, including null and differently cased ones like "Monthly", get the same
    /// "Mensual" label as "monthly". These labels are fixed Spanish text and do not go through
    /// GalnovexLocale.
    /// </summary>
    public static string FrequencyLabel(string value) => value switch
    {
        "daily" => "Diario",
        "weekly" => "Semanal",
        "biweekly" => "Quincenal",
        "monthly" => "Mensual",
        "quarterly" => "Trimestral",
        "semiannual" => "Semestral",
        "annual" => "Anual",
        _ => "Mensual"
    };

    /// <summary>
    /// Lists seven stages from income to the dashboard, in the order the step 2 lead describes.
    /// Titles and captions are fixed Spanish literals, not catalog lookups.
    /// </summary>
    public static readonly IReadOnlyList<OnboardingFlowStage> FlowStages =
    [
        new OnboardingFlowStage("Ingreso", "Registras de dónde entra el dinero"),
        new OnboardingFlowStage("Distribución automática", "Se reparte según tus porcentajes"),
        new OnboardingFlowStage("Fondos", "Cada destino guarda su parte"),
        new OnboardingFlowStage("Gastos", "Gastas desde el fondo correcto"),
        new OnboardingFlowStage("Objetivos", "El capital avanza hacia metas"),
        new OnboardingFlowStage("Patrimonio", "Ves lo que posees menos deudas"),
        new OnboardingFlowStage("Dashboard", "Tu foto financiera en un vistazo")
    ];

    /// <summary>
    /// Each row holds a code, flag, display name and suggested currency, and two rows (United
    /// States and Ecuador) suggest USD. SuggestedCurrency reads only the first row with a matching
    /// code, so codes must stay unique.
    /// </summary>
    public static readonly IReadOnlyList<OnboardingCountryOption> Countries =
    [
        new OnboardingCountryOption("CO", "🇨🇴", "Colombia", "COP"),
        new OnboardingCountryOption("MX", "🇲🇽", "México", "MXN"),
        new OnboardingCountryOption("US", "🇺🇸", "Estados Unidos", "USD"),
        new OnboardingCountryOption("ES", "🇪🇸", "España", "EUR"),
        new OnboardingCountryOption("PE", "🇵🇪", "Perú", "PEN"),
        new OnboardingCountryOption("CL", "🇨🇱", "Chile", "CLP"),
        new OnboardingCountryOption("AR", "🇦🇷", "Argentina", "ARS"),
        new OnboardingCountryOption("EC", "🇪🇨", "Ecuador", "USD")
    ];

    /// <summary>
    /// BRL has no row in Countries, so SuggestedCurrency never proposes it. Every currency that
    /// Countries suggests, and the "USD" default, is listed here.
    /// </summary>
    public static readonly IReadOnlyList<OnboardingCurrencyOption> Currencies =
    [
        new OnboardingCurrencyOption("COP", "🇨🇴", "Peso Colombiano"),
        new OnboardingCurrencyOption("USD", "🇺🇸", "Dólar Estadounidense"),
        new OnboardingCurrencyOption("EUR", "🇪🇺", "Euro"),
        new OnboardingCurrencyOption("MXN", "🇲🇽", "Peso Mexicano"),
        new OnboardingCurrencyOption("CLP", "🇨🇱", "Peso Chileno"),
        new OnboardingCurrencyOption("PEN", "🇵🇪", "Sol Peruano"),
        new OnboardingCurrencyOption("ARS", "🇦🇷", "Peso Argentino"),
        new OnboardingCurrencyOption("BRL", "🇧🇷", "Real Brasileño")
    ];

    /// <summary>
    /// Built once when the static fields initialize, so GalnovexLocale.T runs at that moment. Later
    /// catalog changes do not reach these texts, unlike Title, Lead and Why. Keys compare
    /// case-insensitively, so "Funds" finds the same entry as "funds". The nine entries match the
    /// nine keys HelpKeyForStep returns.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, OnboardingHelpCopy> HelpTopics =
        new Dictionary<string, OnboardingHelpCopy>(StringComparer.OrdinalIgnoreCase)
        {
            ["profile"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.profile.title", "¿Para qué sirve el perfil?"),
                GalnovexLocale.T("onboarding.help.profile.body",
                "Define tu identidad en Galnovex365 y la moneda base. Todos los montos, reportes y conversiones se calculan a partir de esa moneda.")),
            ["sources"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.sources.title", "¿Qué es una Fuente de Ingreso?"),
                GalnovexLocale.T("onboarding.help.sources.body",
                "Clasifica de dónde viene el dinero (salario, freelance, negocio). Facilita reportes y análisis por origen.")),
            ["funds"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.funds.title", "¿Qué son los Fondos?"),
                GalnovexLocale.T("onboarding.help.funds.body",
                "Son “sobres” virtuales donde separas tu dinero según su propósito: vivir el mes, pagar deudas, ahorrar o invertir. Así evitas mezclar todo en una sola cuenta mental.")),
            ["distribution"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.distribution.title", "¿Qué es la Distribución Automática?"),
                GalnovexLocale.T("onboarding.help.distribution.body",
                "Cuando registras un ingreso, Galnovex365 reparte el monto según los porcentajes que definas (deben sumar 100%). Ejemplo: 50% gastos, 20% deudas, 30% patrimonio.")),
            ["debts"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.debts.title", "¿Por qué registrar deudas?"),
                GalnovexLocale.T("onboarding.help.debts.body",
                "Las deudas (pasivos) reducen tu patrimonio neto. Con saldo, interés y cuota, Galnovex365 puede ayudarte a priorizar pagos y ver el impacto real en el Dashboard.")),
            ["patrimony"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.patrimony.title", "¿Qué es el Patrimonio?"),
                GalnovexLocale.T("onboarding.help.patrimony.body",
                "Es el valor de lo que posees (efectivo, vehículos, equipos, inversiones) menos tus deudas. Galnovex365 lo calcula a partir de activos y pasivos.")),
            ["goals"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.goals.title", "¿Qué son los Objetivos?"),
                GalnovexLocale.T("onboarding.help.goals.body",
                "Metas con monto y fecha. Puedes asociarlas a un fondo para ver el avance mientras acumulas capital.")),
            ["expenses"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.expenses.title", "¿Qué son los Gastos Recurrentes?"),
                GalnovexLocale.T("onboarding.help.expenses.body",
                "Pagos que se repiten (arriendo, Internet, Netflix, servicios). Al registrarlos, Galnovex365 proyecta la próxima fecha y compromete liquidez de forma visible.")),
            ["backup"] = new OnboardingHelpCopy(
                GalnovexLocale.T("onboarding.help.backup.title", "¿Para qué sirve la nube?"),
                GalnovexLocale.T("onboarding.help.backup.body",
                "No es el almacenamiento principal. Tus datos viven en este equipo. Google Drive u OneDrive sirven para copias cifradas y usar Galnovex365 en otro computador."))
        };
}
