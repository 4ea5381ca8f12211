using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.DTOs;
using ExpenseTracker.Api.Models;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace ExpenseTracker.Api.Services;

/// <summary>
/// Parses a bank CSV export and bulk-inserts validated entries into the specified month.
///
/// Expected column mapping (0-based):
///   0  Date de comptabilisation   dd/MM/yyyy
///   2  Libellé simplifié           free text
///   7  Sous catégorie              matched against Category.Name (case-insensitive)
///   8  Débit euros                 positive = EXPENSE amount
///   9  Crédit euros                positive = INCOME amount
/// </summary>
public class CsvImportService
{
    // Column indexes in the bank CSV (0-based)
    private const int ColDate        = 0;
    private const int ColLabel       = 2;
    private const int ColSousCategorie = 7;
    private const int ColDebit       = 8;
    private const int ColCredit      = 9;
    /// <summary>
    /// Ten because the highest index read is ColCredit = 9. Shorter rows are rejected before any
    /// indexing.
    /// </summary>
    private const int MinColumns     = 10; // minimum expected

    private readonly ILogger<CsvImportService> _logger;

    public CsvImportService(ILogger<CsvImportService> logger)
        => _logger = logger;

    public async Task<ImportResultDto> ImportAsync(
        Guid monthId,
        Stream csvStream,
        AppDbContext db)
    {
        var errors = new List<ImportErrorDto>();
        var entriesToAdd = new List<Entry>();

        // Pre-load all categories so we can do case-insensitive name matching without N+1 queries
        var categories = await db.Categories.AsNoTracking().ToListAsync();
        // Null when no "Autre" category exists. Unmatched rows then get a null CategoryId.
        var fallbackCategory = categories.FirstOrDefault(c =>
            c.Name.Equals("Autre", StringComparison.OrdinalIgnoreCase));

        using var reader = new StreamReader(csvStream);
        // The first line is always treated as the header. An empty stream returns zero imported
        // and zero errors.
        string? headerLine = await reader.ReadLineAsync(); // Skip header

        if (headerLine == null)
            return new ImportResultDto(0, 0, errors);

        int lineNumber = 1;
        string? rawLine;

        while ((rawLine = await reader.ReadLineAsync()) != null)
        {
            lineNumber++;

            // Rows made only of separators, such as ";;;;", are skipped silently and are not
            // counted as errors.
            if (string.IsNullOrWhiteSpace(rawLine) || rawLine.Replace(";", "").Trim().Length == 0)
                continue;

            var cols = rawLine.Split(';');

            if (cols.Length < MinColumns)
            {
                errors.Add(new ImportErrorDto(lineNumber, $"La ligne ne contient pas les {MinColumns} colonnes attendues."));
                continue;
            }

            var rawDate         = cols[ColDate].Trim();
            var rawLabel        = cols[ColLabel].Trim();
            var sousCategorieRaw = cols[ColSousCategorie].Trim();
            var rawDebit        = cols[ColDebit].Trim();
            var rawCredit       = cols[ColCredit].Trim();

            bool hasCredit = !string.IsNullOrEmpty(rawCredit);
            bool hasDebit  = !string.IsNullOrEmpty(rawDebit);

            // Skip rows where neither amount column is filled
            if (!hasCredit && !hasDebit)
                continue;

            // Credit wins when both columns are filled, and the debit value is then ignored.
            var entryType  = hasCredit ? EntryType.INCOME : EntryType.EXPENSE;
            var rawAmount  = hasCredit ? rawCredit : rawDebit;

            // --- Parse date (dd/MM/yyyy) ---
            if (!DateOnly.TryParseExact(rawDate, "dd/MM/yyyy", FrenchCulture, DateTimeStyles.None, out var entryDate))
            {
                errors.Add(new ImportErrorDto(lineNumber, $"Date invalide '{rawDate}'. Format attendu : JJ/MM/AAAA."));
                continue;
            }

            // --- Parse amount (French format uses comma as decimal separator) ---
            if (!decimal.TryParse(rawAmount, NumberStyles.Number, FrenchCulture, out var rawAmountParsed))
            {
                errors.Add(new ImportErrorDto(lineNumber, $"Montant invalide '{rawAmount}'."));
                continue;
            }

            // Always store a positive amount regardless of encoding
            var amount = Math.Abs(rawAmountParsed);

            // Math.Abs turns "-12,50" into 12.50, so only a parsed zero such as "0,00" reaches
            // this error.
            if (amount <= 0m)
            {
                errors.Add(new ImportErrorDto(lineNumber,
                    $"Le montant doit être supérieur à zéro (valeur lue : '{rawAmount}')."));
                continue;
            }

            // --- Label ---
            if (string.IsNullOrWhiteSpace(rawLabel))
            {
                errors.Add(new ImportErrorDto(lineNumber, "Le libellé de l'opération est vide."));
                continue;
            }

            // The length is measured on the trimmed label.
            if (rawLabel.Length > 200)
            {
                errors.Add(new ImportErrorDto(lineNumber, "Le libellé dépasse 200 caractères."));
                continue;
            }

            // --- Resolve category ---
            Guid? resolvedCategoryId = null;

            if (!string.IsNullOrWhiteSpace(sousCategorieRaw))
            {
                // The first category in load order whose name appears in the sub-category wins,
                // and load order is not specified. An empty category name matches every row.
                // "Autre" is excluded so it only applies as the fallback.
                var matched = categories.FirstOrDefault(c =>
                    !c.Name.Equals("Autre", StringComparison.OrdinalIgnoreCase) &&
                    sousCategorieRaw.Contains(c.Name, StringComparison.OrdinalIgnoreCase));

                resolvedCategoryId = matched?.Id ?? fallbackCategory?.Id;
            }
            else
            {
                resolvedCategoryId = fallbackCategory?.Id;
            }

            // Export orders rows that share an EntryDate by CreatedAt.
            entriesToAdd.Add(new Entry
            {
                Id         = Guid.NewGuid(),
                MonthId    = monthId,
                Type       = entryType,
                Amount     = amount,
                Label      = rawLabel,
                CategoryId = resolvedCategoryId,
                EntryDate  = entryDate,
                CreatedAt  = DateTime.UtcNow
            });
        }

        // Persist valid rows
        if (entriesToAdd.Count > 0)
        {
            // All valid rows are saved in a single SaveChanges. Rejected rows never block the
            // valid ones.
            db.Entries.AddRange(entriesToAdd);
            await db.SaveChangesAsync();

            _logger.LogInformation("Imported {Count} entries for month {MonthId}.", entriesToAdd.Count, monthId);
        }

        return new ImportResultDto(
            ImportedCount: entriesToAdd.Count,
            ErrorCount:    errors.Count,
            Errors:      errors);
    }

    /// <summary>
    /// French culture used to parse dates and amounts (comma as the decimal separator).
    /// </summary>
    private static readonly CultureInfo FrenchCulture = CultureInfo.GetCultureInfo("fr-FR");
}
