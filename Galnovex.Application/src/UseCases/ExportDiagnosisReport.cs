/*
 * Exports the diagnosis board as a standalone HTML file. It loads the board through
 * LoadDiagnosisBoard for the given user, makes sure the target folder exists and writes one file
 * whose path it returns. BuildHtml lays the page out in a fixed order: a heading line with user,
 * period and generation time, then the headline, the summary cards as a list, the findings as a
 * list, and the technical checks as a five-column table. Every board text is HTML-encoded on the
 * way in.
 */
using System.Net;
using System.Text;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Writes the diagnosis board as an HTML page into a folder and returns the file path.</summary>
public sealed class ExportDiagnosisReport
{
    private readonly LoadDiagnosisBoard _load;

    public ExportDiagnosisReport(LoadDiagnosisBoard load) => _load = load;

    public async Task<string> ExecuteAsync(string directory, long userId = 1, CancellationToken ct = default)
    {
        var board = await _load.ExecuteAsync(userId, ct).ConfigureAwait(false);
        // The folder is created before writing, so a missing folder does not make the write fail;
        // an existing folder is left as is.
        Directory.CreateDirectory(directory);
        // The stamp uses local time down to the minute. Two exports within the same minute get the
        // same name, and the later write replaces the earlier file.
        var path = Path.Combine(directory, $"galnovex365-diagnostico-{DateTime.Now:yyyyMMdd-HHmm}.html");
        await File.WriteAllTextAsync(path, BuildHtml(board), ct).ConfigureAwait(false);
        return path;
    }

    /// <summary>Every text from the board is HTML-encoded.</summary>
    private static string BuildHtml(DiagnosisBoardReadModel board)
    {
        // E first turns null into an empty string, so a missing text leaves an empty cell instead
        // of failing. Markup characters such as < are then encoded, so they show as text.
        static string E(string? s) => WebUtility.HtmlEncode(s ?? "");
        // In this raw string literal, the indentation up to the closing quotes is stripped from
        // every line.
        var sb = new StringBuilder("""
            <!DOCTYPE html><html lang="es"><head><meta charset="utf-8"/><title>Galnovex365 — Diagnóstico</title>
            <style>body{font-family:Segoe UI,Roboto,Arial,sans-serif;color:#0F172A;margin:24px}table{border-collapse:collapse;width:100%}
            th,td{border-bottom:1px solid #E7ECF2;padding:6px;text-align:left;font-size:12.5px}.meta{color:#64748B}</style></head><body>
            """);
        sb.Append($"<h1>Diagnóstico financiero</h1><p class=\"meta\">{E(board.UserDisplayName)} · {E(board.PeriodLabel)} · Generado: {E(board.GeneratedAt)}</p>");
        sb.Append($"<h2>{E(board.Headline.Title)}</h2><p>{E(board.Headline.Subtitle)}</p><p><strong>{E(board.SystemStatusLabel)}</strong></p><ul>");
        foreach (var card in board.SummaryCards)
            sb.Append($"<li><strong>{E(card.Title)}:</strong> {E(card.Value)} — {E(card.Description)}</li>");
        sb.Append("</ul><h2>Hallazgos</h2><ul>");
        foreach (var f in board.Findings)
            sb.Append($"<li><strong>{E(f.LevelLabel)} · {E(f.Title)}</strong>: {E(f.Message)} {E(f.ActionHint)}</li>");
        sb.Append("</ul><h2>Verificaciones</h2><table><tr><th>Módulo</th><th>Estado</th><th>Esperado</th><th>Calculado</th><th>Diferencia</th></tr>");
        foreach (var t in board.TechnicalChecks)
            sb.Append($"<tr><td>{E(t.Module)}</td><td>{E(t.StatusLabel)}</td><td>{E(t.ExpectedDisplay)}</td><td>{E(t.CalculatedDisplay)}</td><td>{E(t.DifferenceDisplay)}</td></tr>");
        return sb.Append("</table></body></html>").ToString();
    }
}
