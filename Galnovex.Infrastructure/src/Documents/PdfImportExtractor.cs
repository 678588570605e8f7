/*
 * Turns raw document text into at most one imported expense row using heuristics: the first
 * parsable date, the largest Spanish-formatted amount and the first plausible top line as vendor.
 * The amount is treated as VAT-inclusive and split into subtotal and tax using the given rate.
 * Empty text, or no positive amount, gives a result with Success false and an Error message.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Galnovex.Infrastructure.Documents
{
    public class PdfImportExtractor
    {
        public class ExtractionResult
        {
            public List<ImportedExpenseRow> ExtractedExpenses { get; set; } = new();
            public bool Success { get; set; }
            public string Error { get; set; } = string.Empty;
        }

        public ExtractionResult ExtractFromRawText(string rawText, double defaultVat = 21.0)
        {
            var result = new ExtractionResult();
            if (string.IsNullOrWhiteSpace(rawText))
            {
                result.Error = "No text could be extracted from the file";
                return result;
            }

            // Date and vendor always produce a value, falling back to the current time and an
            // empty string, so only the amount can reject the document.
            var extractedDate = ExtractDate(rawText);
            var extractedAmount = ExtractAmount(rawText);
            var extractedVendor = ExtractVendor(rawText);

            if (extractedAmount <= 0)
            {
                result.Error = "No valid amount found in the document";
                return result;
            }

            // Worked example with the default rate of 21: an amount of 121,00 gives SubTotal 121 /
            // 1.21 = 100 and TaxAmount 121 − 100 = 21.
            result.ExtractedExpenses.Add(new ImportedExpenseRow
            {
                Vendor = extractedVendor,
                Date = extractedDate,
                Amount = extractedAmount,
                TaxRate = defaultVat,
                TaxAmount = extractedAmount - (extractedAmount / (1 + ((decimal)defaultVat / 100))),
                SubTotal = extractedAmount / (1 + ((decimal)defaultVat / 100)),
                Total = extractedAmount
            });

            result.Success = true;
            return result;
        }

        private DateTime ExtractDate(string text)
        {
            // Day-first dates are tried before year-first ones, and each pattern accepts slash,
            // dash or dot separators.
            var regexes = new[]
            {
                new Regex(@"\b(\d{2})[/\-.](\d{2})[/\-.](\d{4})\b"),
                new Regex(@"\b(\d{4})[/\-.](\d{2})[/\-.](\d{2})\b")
            };

            foreach (var regex in regexes)
            {
                var match = regex.Match(text);
                if (match.Success)
                {
                    // A four-digit first group means the year-first pattern matched. Only the
                    // first match of each pattern is parsed. Mixed separators match the pattern
                    // but fit no format, and an impossible day or month also fails, so control
                    // moves to the next pattern or finally to the current time.
                    if (match.Groups[1].Length == 4)
                    {
                        if (DateTime.TryParseExact(match.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1)) return d1;
                        if (DateTime.TryParseExact(match.Value, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2)) return d2;
                        if (DateTime.TryParseExact(match.Value, "yyyy.MM.dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d3)) return d3;
                    }
                    else
                    {
                        if (DateTime.TryParseExact(match.Value, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1)) return d1;
                        if (DateTime.TryParseExact(match.Value, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2)) return d2;
                        if (DateTime.TryParseExact(match.Value, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d3)) return d3;
                    }
                }
            }
            return DateTime.Now;
        }

        private decimal ExtractAmount(string text)
        {
            // Matches numbers with a comma and exactly two decimals, optionally with dot-separated
            // thousand groups: 1.234,56 and 99,90 match, while 12.50 does not.
            var regex = new Regex(@"(?<!\d)(?:\d{1,3}(?:\.\d{3})+|\d+),\d{2}(?!\d)");
            var matches = regex.Matches(text);
            decimal maxAmount = 0;

            foreach (Match match in matches)
            {
                // The es-ES culture reads the dot as the thousands separator and the comma as the
                // decimal mark, so 1.234,56 becomes 1234.56. The largest parsed match is kept.
                if (decimal.TryParse(match.Value, NumberStyles.Any, new CultureInfo("es-ES"), out var amount))
                {
                    if (amount > maxAmount) maxAmount = amount;
                }
            }

            return maxAmount;
        }

        private string ExtractVendor(string text)
        {
            var lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var ignoreWords = new[] { "factura", "invoice", "ticket", "recibo", "albaran", "receipt" };

            // Only the first five non-empty lines are checked. A line is skipped if it is shorter
            // than three characters after trimming or contains any ignore word anywhere, compared
            // in lowercase, so a line such as Factura 123 is passed over.
            foreach (var line in lines.Take(5))
            {
                var clean = line.Trim();
                if (clean.Length < 3) continue;

                bool isIgnored = ignoreWords.Any(w => clean.ToLowerInvariant().Contains(w));
                if (!isIgnored) return clean;
            }
            return string.Empty;
        }
    }
}
