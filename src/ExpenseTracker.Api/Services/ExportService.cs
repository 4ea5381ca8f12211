/*
 * Builds an Excel workbook in memory for one month and returns it as bytes. ExportMonthAsync loads
 * that month's entries with their categories and writes a styled header. It then writes one row
 * per entry, ordered by date and then by creation time, followed by two bold total rows.
 * GetFileName supplies a matching download name. The caller passes in the database context, so the
 * service keeps no state beyond its logger.
 */
using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.Models;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace ExpenseTracker.Api.Services;

/// <summary>
/// Generates a formatted .xlsx file for a given month using EPPlus.
/// </summary>
public class ExportService
{
    private readonly ILogger<ExportService> _logger;

    public ExportService(ILogger<ExportService> logger)
        => _logger = logger;

    public async Task<byte[]> ExportMonthAsync(Guid monthId, AppDbContext db)
    {
        // Pull all entries for that month, sorted by date then createdAt
        var entries = await db.Entries
            .AsNoTracking()
            .Include(e => e.Category)
            .Where(e => e.MonthId == monthId)
            .OrderBy(e => e.EntryDate)
            .ThenBy(e => e.CreatedAt)
            .ToListAsync();

        _logger.LogInformation("Exporting {Count} entries for month {MonthId}.", entries.Count, monthId);

        using var package = new ExcelPackage();
        var ws = package.Workbook.Worksheets.Add("Saisies");

        // ---- Header row ----
        ws.Cells[1, 1].Value = "Date";
        ws.Cells[1, 2].Value = "Type";
        ws.Cells[1, 3].Value = "Libellé";
        ws.Cells[1, 4].Value = "Catégorie";
        ws.Cells[1, 5].Value = "Montant (€)";

        // Styling covers only the five header cells, A1 to E1.
        using (var headerRange = ws.Cells[1, 1, 1, 5])
        {
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
            headerRange.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(59, 130, 212));
            headerRange.Style.Font.Color.SetColor(System.Drawing.Color.White);
        }

        // ---- Data rows ----
        int row = 2;
        foreach (var entry in entries)
        {
            // The date is written as text in yyyy-MM-dd form rather than as an Excel date value.
            ws.Cells[row, 1].Value = entry.EntryDate.ToString("yyyy-MM-dd");
            ws.Cells[row, 2].Value = entry.Type.ToString();
            ws.Cells[row, 3].Value = entry.Label;
            ws.Cells[row, 4].Value = entry.Category?.Name ?? string.Empty;
            // The amount stays numeric so the euro number format on the next line applies to it.
            ws.Cells[row, 5].Value = entry.Amount;
            ws.Cells[row, 5].Style.Numberformat.Format = "#,##0.00 [$€-40C]";
            row++;
        }

        // ---- Totals ----
        int totalRow = row + 1;
        // The totals leave one blank row after the data. With 3 entries, the data fills rows 2 to
        // 4, row ends at 5, and the totals land on rows 6 and 7. With no entries, they land on
        // rows 3 and 4.
        var totalIncome = entries.Where(e => e.Type == EntryType.INCOME).Sum(e => e.Amount);
        var totalExpense = entries.Where(e => e.Type == EntryType.EXPENSE).Sum(e => e.Amount);

        ws.Cells[totalRow, 3].Value = "Total Entrées";
        ws.Cells[totalRow, 5].Value = totalIncome;
        ws.Cells[totalRow, 5].Style.Numberformat.Format = "#,##0.00 [$€-40C]";
        ws.Cells[totalRow, 3, totalRow, 5].Style.Font.Bold = true;

        int expenseRow = totalRow + 1;
        ws.Cells[expenseRow, 3].Value = "Total Dépenses";
        ws.Cells[expenseRow, 5].Value = totalExpense;
        ws.Cells[expenseRow, 5].Style.Numberformat.Format = "#,##0.00 [$€-40C]";
        ws.Cells[expenseRow, 3, expenseRow, 5].Style.Font.Bold = true;

        // Dimension spans every written cell, totals included. The A1:E1 fallback applies only if
        // Dimension is null.
        ws.Cells[ws.Dimension?.Address ?? "A1:E1"].AutoFitColumns();

        return package.GetAsByteArray();
    }

    /// <summary>
    /// The month is padded to two digits, so month 3 gives suivi-03-{year}.xlsx.
    /// </summary>
    public static string GetFileName(int monthNumber, int year)
        => $"suivi-{monthNumber:00}-{year}.xlsx";
}
