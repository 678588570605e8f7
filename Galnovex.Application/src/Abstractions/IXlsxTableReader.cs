namespace Galnovex.Application.Abstractions;

/// <summary>
/// Puerto para leer hojas Excel (.xlsx) y producir filas de texto simétricas a las de
/// un CSV cargado en memoria. Pensado para reconocimiento de cabeceras y mapeo de
/// columnas al historial financiero: el lector no decide qué significa cada
/// celda, solo entrega el contenido tabular en orden de filas y columnas.
/// </summary>
public interface IXlsxTableReader
{
    /// <summary>
    /// Devuelve cada fila del primer worksheet como una lista ordenada de cadenas:
    /// uno por columna, en orden de fila.
    /// </summary>
    IReadOnlyList<IReadOnlyList<string>> ReadSheetRows(System.IO.Stream xlsxStream);

    /// <summary>
    /// Lee el primer worksheet del libro.
    /// </summary>
    XlsxSheetReadResult ReadFirstSheet(System.IO.Stream xlsxStream);
}
