using System.Xml;
using System.Xml.Linq;

namespace Galnovex.Application.Exports;

/// <summary>Movement sheets exported as SVG, which carry their data as CSV inside a metadata element.</summary>
public static class MovementSheetExport
{
    /// <summary>Returns the CSV held in a &lt;metadata&gt; element whose id contains "csv", or null when there is none.</summary>
    public static string? TryExtractCsvFromSvg(string svgXml)
    {
        try
        {
            var csv = XDocument.Parse(svgXml).Descendants()
                .Where(e => e.Name.LocalName == "metadata"
                    && ((string?)e.Attribute("id"))?.Contains("csv", StringComparison.OrdinalIgnoreCase) == true)
                .Select(e => e.Value.Trim())
                .FirstOrDefault(v => v.Length > 0);
            return csv;
        }
        catch (XmlException)
        {
            return null;
        }
    }
}
