namespace Galnovex.Domain.Finance;

/// <summary>
/// Replica <c>Galnovex.Domain/EngineWriteGate.cs</c> de 1.x. Cualquier
/// mutación financiera debe suceder dentro de un bloque envuelto en
/// <see cref="Run"/>: el gate marca el ámbito como "interno", durante
/// el cual el <c>EngineWriteInterceptor</c> deja pasar los UPDATE.
///
/// Cuando se sale del ámbito externo (depth vuelve a 0) se dispara
/// <see cref="AfterSuccessfulWrite"/>, hook enganchado por la presentación
/// para persistir el .db después de cada operación. Las operaciones
/// anidadas comparten el mismo disparo final, evitando escrituras
/// duplicadas.
///
/// El estado es <see cref="AsyncLocal{T}"/> por dos motivos:
/// <list type="bullet">
///   <item><description>Operaciones en ramas distintas bajo el mismo per-user lock no se interfieren.</description></item>
///   <item><description>Operaciones async (<c>await</c>) no rompen el ámbito entre continuaciones.</description></item>
/// </list>
/// </summary>
public static class EngineWriteGate
{
    /// <summary>
    /// AsyncLocal carries the depth across awaits and keeps it separate for each async flow.
    /// </summary>
    private static readonly AsyncLocal<int> Depth = new();

    /// <summary>
    /// Callback opcional invocado al salir del ámbito externo. La capa
    /// de presentación lo enlaza a <c>UiAppDatabase.SaveNow</c>.
    /// </summary>
    public static Action? AfterSuccessfulWrite { get; set; }

    /// <summary>
    /// True anywhere inside a Run or RunAsync, nested or not.
    /// </summary>
    public static bool IsInside => Depth.Value > 0;

    public static void Run(Action action)
    {
        Depth.Value++;
        try
        {
            action();
            // The hook is called only after the action succeeds and before the depth drops, so
            // only the outermost call sees depth 1; if the action throws, the hook never runs.
            NotifyIfOuter();
        }
        finally
        {
            Depth.Value--;
        }
    }

    public static T Run<T>(Func<T> action)
    {
        Depth.Value++;
        try
        {
            var result = action();
            NotifyIfOuter();
            return result;
        }
        finally
        {
            Depth.Value--;
        }
    }

    public static async Task RunAsync(Func<Task> action)
    {
        Depth.Value++;
        try
        {
            // Awaiting inside the try keeps the depth raised until the task finishes, not just
            // until the first await.
            await action().ConfigureAwait(false);
            NotifyIfOuter();
        }
        finally
        {
            Depth.Value--;
        }
    }

    public static async Task<T> RunAsync<T>(Func<Task<T>> action)
    {
        Depth.Value++;
        try
        {
            var result = await action().ConfigureAwait(false);
            NotifyIfOuter();
            return result;
        }
        finally
        {
            Depth.Value--;
        }
    }

    /// <summary>
    /// Capa defensiva: los engines pueden llamarlo al inicio de
    /// cualquier método de mutación. Lanza si quien invoca no está
    /// dentro de un bloque envuelto en <see cref="Run"/>.
    /// </summary>
    public static void EnsureInside()
    {
        if (!IsInside)
        {
            throw new InvalidOperationException(
                "Financial mutation must run inside EngineWriteGate (mirror of 1.x EngineWriteGate).");
        }
    }

    private static void NotifyIfOuter()
    {
        // Nested scopes see a depth above 1 and skip the hook, so a whole operation triggers one
        // save.
        if (Depth.Value == 1)
        {
            // Errors from the hook are swallowed, so a failed save never turns a completed write
            // into an exception.
            try { AfterSuccessfulWrite?.Invoke(); }
            catch { /* no propagar errores del hook de persistencia. */ }
        }
    }
}
