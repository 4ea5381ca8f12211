/*
 * Serves the HTTP endpoints for the entries of a month: listing, creating, updating and deleting
 * single entries, importing a CSV file into a month and exporting a month as an Excel workbook.
 * Every action works through the injected AppDbContext, and the import and export actions pass
 * that same context on to CsvImportService and ExportService. Routes that start from a month first
 * check that the month exists and answer 404 otherwise, while routes keyed by entry id look the
 * entry up directly. Responses are shaped as EntryDto, with the entry type sent as its enum name
 * and the category name resolved next to the category id.
 */
using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.DTOs;
using ExpenseTracker.Api.Models;
using ExpenseTracker.Api.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ExpenseTracker.Api.Controllers;

/// <summary>
/// There is no route prefix on the class; each action declares its full path, because the routes
/// mix /api/months/... and /api/entries/....
/// </summary>
[ApiController]
[Produces("application/json")]
public class EntriesController : ControllerBase
{
    /// <summary>
    /// All four dependencies come in through the constructor and are never reassigned.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly CsvImportService _csvImportService;
    private readonly ExportService _exportService;
    private readonly ILogger<EntriesController> _logger;

    public EntriesController(
        AppDbContext db,
        CsvImportService csvImportService,
        ExportService exportService,
        ILogger<EntriesController> logger)
    {
        _db = db;
        _csvImportService = csvImportService;
        _exportService = exportService;
        _logger = logger;
    }

    // ── GET /api/months/{monthId}/entries ─────────────────────────────────

    [HttpGet("api/months/{monthId:guid}/entries")]
    [ProducesResponseType(typeof(List<EntryDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetAll(Guid monthId)
    {
        // The month is checked separately so that an unknown month returns 404, while a month with
        // no entries returns 200 with an empty list.
        bool monthExists = await _db.Months.AnyAsync(m => m.Id == monthId);
        if (!monthExists)
        {
            _logger.LogWarning("GetAll entries: month {MonthId} not found.", monthId);
            return NotFound(new { message = "Month not found." });
        }

        // Entries are sorted by entry date, and entries on the same date by creation time, so
        // same-day entries appear in the order they were added; the category name is projected as
        // null when the entry has no category.
        List<EntryDto> entries = await _db.Entries
            .AsNoTracking()
            .Include(e => e.Category)
            .Where(e => e.MonthId == monthId)
            .OrderBy(e => e.EntryDate)
            .ThenBy(e => e.CreatedAt)
            .Select(e => new EntryDto(
                e.Id,
                e.MonthId,
                e.Type.ToString(),
                e.Amount,
                e.Label,
                e.CategoryId,
                e.Category != null ? e.Category.Name : null,
                e.EntryDate,
                e.CreatedAt))
            .ToListAsync();

        return Ok(entries);
    }

    // ── POST /api/months/{monthId}/entries ────────────────────────────────

    [HttpPost("api/months/{monthId:guid}/entries")]
    [ProducesResponseType(typeof(EntryDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Create(Guid monthId, [FromBody] CreateEntryDto dto)
    {
        bool monthExists = await _db.Months.AnyAsync(m => m.Id == monthId);
        if (!monthExists)
        {
            _logger.LogWarning("Create entry: month {MonthId} not found.", monthId);
            return NotFound(new { message = "Month not found." });
        }

        // The parse is case-sensitive, so "EXPENSE" is accepted but "expense" gets a 400.
        if (!Enum.TryParse<EntryType>(dto.Type, out EntryType entryType))
        {
            return BadRequest(new { message = "Invalid entry type." });
        }

        // The category is checked only for expenses that name one; an expense without a category
        // and an income entry skip the lookup.
        if (entryType == EntryType.EXPENSE && dto.CategoryId.HasValue)
        {
            bool categoryExists = await _db.Categories.AnyAsync(c => c.Id == dto.CategoryId.Value);
            if (!categoryExists)
            {
                return BadRequest(new { message = "Category not found." });
            }
        }

        // The server assigns the id and CreatedAt, and MonthId comes from the route, not the body.
        Entry entry = new()
        {
            Id = Guid.NewGuid(),
            MonthId = monthId,
            Type = entryType,
            Amount = dto.Amount,
            Label = dto.Label,
            CategoryId = dto.CategoryId,
            EntryDate = dto.EntryDate,
            CreatedAt = DateTime.UtcNow
        };

        _db.Entries.Add(entry);
        await _db.SaveChangesAsync();

        _logger.LogInformation("Entry {Id} created in month {MonthId}.", entry.Id, monthId);

        // The name is looked up after saving; FindAsync returns the Category the context already
        // tracks or otherwise queries for it, and a missing category yields a null name.
        string? categoryName = entry.CategoryId.HasValue
            ? (await _db.Categories.FindAsync(entry.CategoryId.Value))?.Name
            : null;

        EntryDto result = new(
            entry.Id,
            entry.MonthId,
            entry.Type.ToString(),
            entry.Amount,
            entry.Label,
            entry.CategoryId,
            categoryName,
            entry.EntryDate,
            entry.CreatedAt);

        // The Location header points at GetAll for this month rather than at the single entry.
        return CreatedAtAction(nameof(GetAll), new { monthId }, result);
    }

    // ── PUT /api/entries/{id} ─────────────────────────────────────────────

    [HttpPut("api/entries/{id:guid}")]
    [ProducesResponseType(typeof(EntryDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Update(Guid id, [FromBody] UpdateEntryDto dto)
    {
        // FindAsync returns a tracked entity, so the assignments below are what SaveChangesAsync
        // writes back.
        Entry? entry = await _db.Entries.FindAsync(id);
        if (entry is null)
        {
            _logger.LogWarning("Update entry: entry {Id} not found.", id);
            return NotFound(new { message = "Entry not found." });
        }

        if (!Enum.TryParse<EntryType>(dto.Type, out EntryType entryType))
        {
            return BadRequest(new { message = "Invalid entry type." });
        }

        if (entryType == EntryType.EXPENSE && dto.CategoryId.HasValue)
        {
            bool categoryExists = await _db.Categories.AnyAsync(c => c.Id == dto.CategoryId.Value);
            if (!categoryExists)
            {
                return BadRequest(new { message = "Category not found." });
            }
        }

        // Every editable field is replaced from the body, so a null CategoryId clears the
        // category; MonthId and CreatedAt keep their stored values.
        entry.Type = entryType;
        entry.Amount = dto.Amount;
        entry.Label = dto.Label;
        entry.CategoryId = dto.CategoryId;
        entry.EntryDate = dto.EntryDate;

        await _db.SaveChangesAsync();

        _logger.LogInformation("Entry {Id} updated.", id);

        string? categoryName = entry.CategoryId.HasValue
            ? (await _db.Categories.FindAsync(entry.CategoryId.Value))?.Name
            : null;

        EntryDto result = new(
            entry.Id,
            entry.MonthId,
            entry.Type.ToString(),
            entry.Amount,
            entry.Label,
            entry.CategoryId,
            categoryName,
            entry.EntryDate,
            entry.CreatedAt);

        return Ok(result);
    }

    // ── DELETE /api/entries/{id} ──────────────────────────────────────────

    [HttpDelete("api/entries/{id:guid}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete(Guid id)
    {
        Entry? entry = await _db.Entries.FindAsync(id);
        if (entry is null)
        {
            _logger.LogWarning("Delete entry: entry {Id} not found.", id);
            return NotFound(new { message = "Entry not found." });
        }

        _db.Entries.Remove(entry);
        await _db.SaveChangesAsync();

        _logger.LogInformation("Entry {Id} deleted.", id);
        return NoContent();
    }

    // ── POST /api/months/{monthId}/import-csv ─────────────────────────────

    [HttpPost("api/months/{monthId:guid}/import-csv")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(typeof(ImportResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ImportCsv(Guid monthId, IFormFile file)
    {
        // The month is checked before the file, so an unknown month gives 404 even when no file
        // was sent.
        bool monthExists = await _db.Months.AnyAsync(m => m.Id == monthId);
        if (!monthExists)
        {
            _logger.LogWarning("ImportCsv: month {MonthId} not found.", monthId);
            return NotFound(new { message = "Month not found." });
        }

        // A null file covers a request without a form field named file, and an empty upload is
        // rejected the same way.
        if (file is null || file.Length == 0)
        {
            return BadRequest(new { message = "No file provided." });
        }

        using Stream stream = file.OpenReadStream();
        // The stream is declared with using, so it stays open until the import finishes and is
        // disposed when the action returns; the service is given this controller's context.
        ImportResultDto result = await _csvImportService.ImportAsync(monthId, stream, _db);

        return Ok(result);
    }

    // ── GET /api/months/{monthId}/export-excel ────────────────────────────

    [HttpGet("api/months/{monthId:guid}/export-excel")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportExcel(Guid monthId)
    {
        // The month row itself is loaded, not just tested for existence, because its number and
        // year name the download.
        Month? month = await _db.Months.AsNoTracking().FirstOrDefaultAsync(m => m.Id == monthId);
        if (month is null)
        {
            _logger.LogWarning("ExportExcel: month {MonthId} not found.", monthId);
            return NotFound(new { message = "Month not found." });
        }

        byte[] bytes = await _exportService.ExportMonthAsync(monthId, _db);
        string fileName = ExportService.GetFileName(month.MonthNumber, month.Year);

        // The content type is the standard MIME type for an .xlsx workbook, and passing fileName
        // makes the response a download with that name.
        return File(
            bytes,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            fileName);
    }
}
