/*
 * Holds fixed, in-code definitions for three catalogs: expense categories with their subcategory
 * names, asset types with the extra input fields each one asks for, and capital funds with a
 * decimal weight and a position. Each catalog is a static readonly list, built once when the class
 * is first used. Nothing here reads or writes storage. The lists share no state and can be read in
 * any order. User-facing text is in Spanish, while the first string of each category and asset
 * type is a lowercase English key.
 */
namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Because the class is internal, the catalogs are visible only inside this assembly. It has no
/// instance members, so all access goes through the three static fields below.
/// </summary>
internal static class StandardCatalogDefinitions
{
    /// <summary>
    /// Each entry passes, in order: a lowercase English key, a Spanish display name, an icon token,
    /// a hex color, a Spanish description and an array of subcategory names. All 18 keys are
    /// distinct, so a key can single out one entry. Icons and colors repeat ("activity" serves
    /// food, health and pets, and #0EA5E9 serves transport and travel), so neither can tell entries
    /// apart. Every subcategory array ends with "Otros". Names also recur across categories, such
    /// as "Internet" under housing, business and technology, so a subcategory name is unique only
    /// together with its category.
    /// </summary>
    public static readonly IReadOnlyList<StandardExpenseCategoryDef> ExpenseCategories = new[]
    {
        new StandardExpenseCategoryDef("housing", "Vivienda", "home", "#3B82F6", "Costos del hogar, servicios y mantenimiento.", new[] { "Arriendo", "Hipoteca", "Administración", "Servicios Públicos", "Agua", "Energía", "Gas", "Internet", "Telefonía fija", "Reparaciones", "Remodelaciones", "Muebles", "Electrodomésticos", "Seguridad", "Jardinería", "Decoración", "Limpieza", "Otros" }),
        new StandardExpenseCategoryDef("food", "Alimentación", "activity", "#10B981", "Compras de alimentos y consumo fuera del hogar.", new[] { "Mercado", "Supermercado", "Carnes", "Frutas", "Verduras", "Restaurante", "Cafetería", "Comida rápida", "Domicilios", "Panadería", "Bebidas", "Snacks", "Otros" }),
        new StandardExpenseCategoryDef("transport", "Transporte", "car", "#0EA5E9", "Movilidad, vehículo, pasajes y mantenimiento.", new[] { "Combustible", "Transporte Público", "Transporte por Aplicación", "Pasajes", "Parqueaderos", "Peajes", "Mantenimiento", "Documentación", "Seguros", "Vehículo", "Emergencias", "Otros" }),
        new StandardExpenseCategoryDef("health", "Salud", "activity", "#EF476F", "Bienestar, atención médica y protección de salud.", new[] { "Medicina General", "Especialistas", "Odontología", "Medicamentos", "Exámenes", "Hospitalización", "Terapias", "EPS", "Seguro Médico", "Óptica", "Gimnasio", "Psicología", "Otros" }),
        new StandardExpenseCategoryDef("education", "Educación", "graduation-cap", "#8B5CF6", "Formación académica y desarrollo profesional.", new[] { "Matrícula", "Pensiones", "Cursos", "Libros", "Plataformas", "Certificaciones", "Material educativo", "Uniformes", "Transporte escolar", "Otros" }),
        new StandardExpenseCategoryDef("business", "Empresa", "building-2", "#F59E0B", "Operación, administración y crecimiento empresarial.", new[] { "Nómina", "Marketing", "Publicidad", "Software", "Hosting", "Dominio", "Internet", "Papelería", "Equipos", "Impuestos", "Honorarios", "Servicios", "Otros" }),
        new StandardExpenseCategoryDef("trading", "Trading", "trending-up", "#F97316", "Operación en mercados, plataformas y formación.", new[] { "Depósitos", "Retiros", "Comisiones", "Swap", "Plataformas", "VPS", "Datos de mercado", "Herramientas", "Educación", "Otros" }),
        new StandardExpenseCategoryDef("entertainment", "Entretenimiento", "sparkles", "#EC4899", "Ocio, cultura, suscripciones y experiencias.", new[] { "Streaming", "Cine", "Videojuegos", "Eventos", "Conciertos", "Deportes", "Suscripciones", "Libros", "Música", "Otros" }),
        new StandardExpenseCategoryDef("finance", "Finanzas", "landmark", "#14B8A6", "Servicios financieros, créditos e inversiones.", new[] { "Comisiones Bancarias", "Intereses", "Créditos", "Tarjetas", "Inversiones", "Dividendos", "Impuestos Financieros", "Seguros Financieros", "Otros" }),
        new StandardExpenseCategoryDef("shopping", "Compras", "wallet", "#A855F7", "Compras personales y artículos de consumo.", new[] { "Hogar", "Cuidado personal", "Accesorios", "Tiendas online", "Grandes superficies", "Otros" }),
        new StandardExpenseCategoryDef("clothing", "Ropa", "user", "#6366F1", "Vestuario, calzado y accesorios.", new[] { "Ropa", "Calzado", "Accesorios", "Lavandería", "Arreglos", "Otros" }),
        new StandardExpenseCategoryDef("pets", "Mascotas", "activity", "#84CC16", "Cuidado, alimentación y salud de mascotas.", new[] { "Alimento", "Veterinario", "Medicamentos", "Higiene", "Accesorios", "Guardería", "Otros" }),
        new StandardExpenseCategoryDef("gifts", "Regalos", "gem", "#F43F5E", "Obsequios, celebraciones y donaciones.", new[] { "Cumpleaños", "Celebraciones", "Navidad", "Donaciones", "Detalles", "Otros" }),
        new StandardExpenseCategoryDef("technology", "Tecnología", "laptop", "#06B6D4", "Equipos, software, conectividad y soporte.", new[] { "Computadores", "Celulares", "Accesorios", "Software", "Suscripciones", "Internet", "Reparaciones", "Otros" }),
        new StandardExpenseCategoryDef("travel", "Viajes", "plane", "#0EA5E9", "Desplazamientos, alojamiento y experiencias de viaje.", new[] { "Vuelos", "Alojamiento", "Transporte", "Alimentación", "Actividades", "Seguro de viaje", "Documentación", "Otros" }),
        new StandardExpenseCategoryDef("children", "Hijos", "user", "#22C55E", "Educación, cuidado y bienestar de los hijos.", new[] { "Educación", "Salud", "Ropa", "Alimentación", "Actividades", "Cuidado", "Juguetes", "Otros" }),
        new StandardExpenseCategoryDef("taxes", "Impuestos", "scale", "#64748B", "Obligaciones tributarias, tasas y contribuciones.", new[] { "Renta", "IVA", "Predial", "Vehicular", "Industria y comercio", "Retenciones", "Tasas", "Otros" }),
        new StandardExpenseCategoryDef("other", "Otros", "layers", "#94A3B8", "Gastos que no pertenecen a otra categoría.", new[] { "General", "Imprevistos", "Otros" }),
    };

    /// <summary>
    /// Each entry passes a key, a Spanish name and description, an icon token, a hex color, a group
    /// string, three booleans, an integer position and an array of (key, label, hint) tuples for
    /// the fields that type asks for. Positions currently run 1 to 10 in list order, so a type
    /// added mid-list needs its number chosen against the others. Groups are shared: bank and cash
    /// are both "liquidity", equipment and other are both "others". Only bank and cash set the
    /// third boolean. The first is set for stocks, etf, business and real_estate, and the second
    /// for real_estate, vehicle and equipment.
    /// </summary>
    public static readonly IReadOnlyList<StandardAssetTypeDef> AssetTypes = new[]
    {
        new StandardAssetTypeDef("bank", "Cuenta Bancaria", "Cuentas de ahorro, corrientes y billeteras digitales.", "landmark", "#0EA5E9", "liquidity", false, false, true, 1, new[] { ("bank", "Banco", "Ej. Bancolombia"), ("account_type", "Tipo de cuenta", "Ahorros, corriente, billetera…"), ("currency", "Moneda", "COP, USD…") }),
        new StandardAssetTypeDef("stocks", "Acciones", "Acciones y ETFs en tu portafolio de inversión.", "trending-up", "#6D5DF6", "investment", true, false, false, 2, new[] { ("ticker", "Ticker", "Ej. AAPL, VOO"), ("quantity", "Cantidad", "Número de acciones"), ("avg_price", "Precio promedio", "Precio promedio de compra"), ("current_price", "Precio actual", "Último precio conocido"), ("broker", "Broker", "Ej. Interactive Brokers") }),
        new StandardAssetTypeDef("etf", "ETF", "Fondos cotizados en bolsa.", "pie-chart", "#8B5CF6", "investment", true, false, false, 3, new[] { ("ticker", "Ticker", "Ej. VOO"), ("quantity", "Cantidad", "Número de unidades"), ("avg_price", "Precio promedio", "Precio promedio de compra"), ("current_price", "Precio actual", "Último precio conocido"), ("broker", "Broker", "Ej. Interactive Brokers") }),
        new StandardAssetTypeDef("business", "Empresa", "Empresas o participaciones en negocios.", "building-2", "#F59E0B", "business", true, false, false, 4, new[] { ("participation", "Participación (%)", "Ej. 100"), ("sector", "Sector", "Ej. Tecnología, comercio…") }),
        new StandardAssetTypeDef("real_estate", "Bien Raíz", "Apartamentos, casas, lotes y propiedades.", "home", "#0EA5E9", "real_estate", true, true, false, 5, new[] { ("address", "Dirección", "Ubicación del inmueble"), ("mortgage", "Hipoteca asociada", "Ej. Crédito hipotecario Bancolombia"), ("area", "Área (m²)", "Ej. 120") }),
        new StandardAssetTypeDef("vehicle", "Vehículo", "Carros, motos y otros vehículos.", "car", "#64748B", "vehicles", false, true, false, 6, new[] { ("brand", "Marca", "Ej. Toyota"), ("model", "Modelo", "Ej. Corolla Cross"), ("year", "Año", "Ej. 2022") }),
        new StandardAssetTypeDef("crypto", "Criptomoneda", "Bitcoin, Ethereum y otros criptoactivos.", "coins", "#8B5CF6", "crypto", false, false, false, 7, new[] { ("symbol", "Moneda", "Ej. BTC, ETH"), ("quantity", "Cantidad", "Ej. 0.25"), ("avg_price", "Precio promedio", "Precio promedio de compra"), ("wallet", "Wallet / Exchange", "Ej. Binance, Ledger") }),
        new StandardAssetTypeDef("cash", "Efectivo", "Dinero en efectivo disponible.", "wallet", "#10B981", "liquidity", false, false, true, 8, new[] { ("location", "Ubicación", "Ej. Caja fuerte, billetera"), ("currency", "Moneda", "COP, USD…") }),
        new StandardAssetTypeDef("equipment", "Equipos", "Maquinaria, equipos y herramientas de valor.", "laptop", "#64748B", "others", false, true, false, 9, new[] { ("category", "Categoría", "Ej. Equipo, colección, arte…") }),
        new StandardAssetTypeDef("other", "Otro Activo", "Equipos, colecciones u otros activos de valor.", "gem", "#94A3B8", "others", false, false, false, 10, new[] { ("category", "Categoría", "Ej. Equipo, colección, arte…") }),
    };

    /// <summary>
    /// Unlike the two lists above, a fund has no lowercase key. Each entry passes a Spanish name, a
    /// description, an icon token, a hex color, the string "medium" (the same for all nine), a
    /// decimal weight and a position running 1 to 9. The weights currently total 100 (25 + 20 + 10
    /// + 15 + 10 + 5 + 5 + 5 + 5), so changing one without offsetting another moves that total away
    /// from 100. The m suffix keeps each weight a decimal rather than a double.
    /// </summary>
    public static readonly IReadOnlyList<StandardCapitalFundDef> CapitalFunds = new[]
    {
        new StandardCapitalFundDef("Gastos Mensuales", "Liquidez para gastos operativos del mes.", "wallet", "#6D5DF6", "medium", 25m, 1),
        new StandardCapitalFundDef("Deudas", "Reserva para servicio y reducción de deuda.", "credit-card", "#EF4444", "medium", 20m, 2),
        new StandardCapitalFundDef("Emergencias", "Colchón de seguridad financiera.", "shield", "#F59E0B", "medium", 10m, 3),
        new StandardCapitalFundDef("Inversiones", "Capital para crecimiento patrimonial.", "trending-up", "#10B981", "medium", 15m, 4),
        new StandardCapitalFundDef("Patrimonio", "Construcción de patrimonio neto.", "landmark", "#0EA5E9", "medium", 10m, 5),
        new StandardCapitalFundDef("Vehículo", "Meta o mantenimiento de vehículo.", "car", "#64748B", "medium", 5m, 6),
        new StandardCapitalFundDef("Apartamento", "Meta de vivienda / cuota inicial.", "home", "#3B82F6", "medium", 5m, 7),
        new StandardCapitalFundDef("Viajes", "Fondo para viajes y experiencias.", "plane", "#EC4899", "medium", 5m, 8),
        new StandardCapitalFundDef("Capital Trading", "Capital operativo de trading.", "activity", "#F97316", "medium", 5m, 9),
    };
}
