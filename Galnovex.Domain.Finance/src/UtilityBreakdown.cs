namespace Galnovex.Domain.Finance;

/// <summary>
/// Painel de debug: como a renda bruta se reduz até virar o limite que pode ser classificado.
/// Nenhum número aqui é guardado no snapshot — é output de leitura altamente volátil.
/// <list type="bullet">
/// <item><description><see cref="Registered"/> — raw já registado em <c>income_entries</c> (única fonte de verdade).</description></item>
/// <item><description><see cref="RawPending"/> — linhas <c>'planned'</c> ainda não registadas; só visível no painel.</description></item>
/// <item><description><see cref="AssignedToFunds"/> — soma das parks dos fundos (todas as direcções).</description></item>
/// <item><description><see cref="AvailableToAssign"/> — limite da criação de fundos.</description></item>
/// <item><description><see cref="ConsumedByExpenses"/> — despesas reais já executadas.</description></item>
/// <item><description><see cref="Warning"/> — <c>ConsumedByExpenses &gt; AvailableToAssign</c> (over-allocation consciente).</description></item>
/// </list>
/// </summary>
public sealed record UtilityBreakdown(
    decimal Registered,
    decimal RawPending,
    decimal AssignedToFunds,
    decimal AvailableToAssign,
    decimal ConsumedByExpenses,
    bool Warning);
