using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Serilog;

namespace QuranTeachingApp.Services;

public static class CsvExportHelper
{
    /// <summary>
    /// Asks where to save fileName.csv, then writes the header line and one line a row in UTF-8
    /// with a byte-order mark, so that Excel opens the Arabic text correctly. Cancelling the
    /// dialog writes nothing.
    /// </summary>
    public static void ExportToCsv(string[] headers, List<string[]> rows, string fileName)
    {
        var dialog = new SaveFileDialog
        {
            FileName = fileName + ".csv",
            DefaultExt = ".csv",
            Filter = "CSV (*.csv)|*.csv"
        };
        if (dialog.ShowDialog() != true)
            return;

        try
        {
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", headers.Select(QuoteField)));
            foreach (var row in rows)
                csv.AppendLine(string.Join(",", row.Select(QuoteField)));

            File.WriteAllText(dialog.FileName, csv.ToString(), new UTF8Encoding(true));
            MessageBox.Show($"تم التصدير بنجاح! ✅\n\n{dialog.FileName}", "نجح",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error writing CSV file");
            MessageBox.Show("خطأ في التصدير: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// A field holding a comma, a quote or a line break is quoted, with its quotes doubled.
    /// </summary>
    private static string QuoteField(string? field)
    {
        field ??= string.Empty;
        return field.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0
            ? "\"" + field.Replace("\"", "\"\"") + "\""
            : field;
    }
}
