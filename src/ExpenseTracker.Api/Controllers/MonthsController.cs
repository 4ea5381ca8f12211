/*
 * Lists months, creates a month for a given year and month number, and reports a month's income,
 * expense and balance totals. Creating a month can also create its salary income entry in the same
 * save, and the created response points at the summary endpoint for the new month.
 */
using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.DTOs;
using ExpenseTracker.Api.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ExpenseTracker.Api.Controllers;

[ApiController]
[Route("api/months")]
[Produces("application/json")]
public class MonthsController : ControllerBase
{
    private readonly AppDbContext _db;
    private readonly ILogger<MonthsController> _logger;

    public MonthsController(AppDbContext db, ILogger<MonthsController> logger)
    {
        _db = db;
        _logger = logger;
    }

    // ── GET /api/months ───────────────────────────────────────────────────

    [HttpGet]
    [ProducesResponseType(typeof(List<MonthDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAll()
    {
        // Newest first: by year descending, then by month number descending within a year.
        List<MonthDto> months = await _db.Months
            .AsNoTracking()
            .OrderByDescending(m => m.Year)
            .ThenByDescending(m => m.MonthNumber)
            .Select(m => new MonthDto(m.Id, m.Year, m.MonthNumber, m.DefaultSalary, m.CreatedAt))
            .ToListAsync();

        return Ok(months);
    }

    // ── POST /api/months ──────────────────────────────────────────────────

    [HttpPost]
    [ProducesResponseType(typeof(MonthDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> Create([FromBody] CreateMonthDto dto)
    {
        // Only one month per year and month number is accepted; a duplicate gets 409 before
        // anything is added.
        bool exists = await _db.Months.AnyAsync(m => m.Year == dto.Year && m.MonthNumber == dto.Month);
        if (exists)
        {
            _logger.LogWarning("Conflict: month {Year}-{Month} already exists.", dto.Year, dto.Month);
            return Conflict(new { message = "A month with this year and month number already exists." });
        }

        Month month = new()
        {
            Id = Guid.NewGuid(),
            Year = dto.Year,
            MonthNumber = dto.Month,
            DefaultSalary = dto.DefaultSalary,
            CreatedAt = DateTime.UtcNow
        };

        // The month is only staged here; it is written together with the optional salary entry by
        // the single SaveChangesAsync below, so both rows are saved in one call.
        _db.Months.Add(month);

        // Create the salary income entry if DefaultSalary > 0
        if (dto.DefaultSalary > 0)
        {
            // The salary entry is dated the first of the month and has no category; new DateOnly
            // throws if the year or month is out of range, for example month 13.
            Entry income = new()
            {
                Id = Guid.NewGuid(),
                MonthId = month.Id,
                Type = EntryType.INCOME,
                Amount = dto.DefaultSalary,
                Label = "Salaire",
                CategoryId = null,
                EntryDate = new DateOnly(dto.Year, dto.Month, 1),
                CreatedAt = DateTime.UtcNow
            };
            _db.Entries.Add(income);
        }

        await _db.SaveChangesAsync();

        _logger.LogInformation("Month {Year}-{Month} created with id {Id}.",
            month.Year, month.MonthNumber, month.Id);

        MonthDto result = new(month.Id, month.Year, month.MonthNumber, month.DefaultSalary, month.CreatedAt);

        return CreatedAtAction(nameof(GetSummary), new { id = month.Id }, result);
    }

    // ── GET /api/months/{id}/summary ──────────────────────────────────────

    [HttpGet("{id:guid}/summary")]
    [ProducesResponseType(typeof(MonthSummaryDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetSummary(Guid id)
    {
        Month? month = await _db.Months.FindAsync(id);
        if (month is null)
        {
            _logger.LogWarning("GetSummary: month {Id} not found.", id);
            return NotFound(new { message = "Month not found." });
        }

        // All entries of the month are loaded and summed in memory; with no entries both sums are
        // 0 and the balance is 0.
        List<Entry> entries = await _db.Entries
            .Where(e => e.MonthId == id)
            .ToListAsync();

        decimal totalIncome = entries.Where(e => e.Type == EntryType.INCOME).Sum(e => e.Amount);
        decimal totalExpense = entries.Where(e => e.Type == EntryType.EXPENSE).Sum(e => e.Amount);
        // Example: one income of 2000 and expenses of 350.50 and 120 give totalIncome 2000,
        // totalExpense 470.50 and balance 1529.50; the balance goes negative when expenses exceed
        // income.
        decimal balance = totalIncome - totalExpense;

        MonthSummaryDto summary = new(month.Id, month.Year, month.MonthNumber, totalIncome, totalExpense, balance);

        return Ok(summary);
    }
}
