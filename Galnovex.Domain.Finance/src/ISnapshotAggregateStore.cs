
namespace Galnovex.Domain.Finance;

/// <summary>
/// Leitura dos agregados do usuário que alimentam o snapshot. Cada etapa do
/// snapshot lê dados que a anterior acabou de escrever, então o motor consulta o
/// banco inúmeras vezes no mesmo request, reconsultando o mesmo catálogo de
/// moeda e o mesmo conjunto de cofres dezenas de vezes. Este contrato permite
/// buscar cada agregado uma vez e servi-lo do cache durante o request; a
/// invalidação continua responsabilidade da camada que faz cada escrita.
/// </summary>
public interface ISnapshotAggregateStore
{
    /// <summary>
    /// Returns the aggregates for one user, fetched once and then served from cache for the rest of
    /// the request. Any writer must invalidate this cache, or later snapshot steps will see stale
    /// data.
    /// </summary>
    Task<SnapshotAggregates> LoadAsync(long userId, CancellationToken cancellationToken = default);
}
