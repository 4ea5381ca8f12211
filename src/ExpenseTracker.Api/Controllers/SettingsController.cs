/*
 * Exposes application settings as key and value pairs: a list of all of them sorted by key, and an
 * update of the default salary setting. The update changes an existing row only and reports 404
 * when the key is absent.
 */
using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.DTOs;
using ExpenseTracker.Api.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ExpenseTracker.Api.Controllers;

[ApiController]
[Route("api/settings")]
[Produces("application/json")]
public class SettingsController : ControllerBase
{
    private readonly AppDbContext _db;
    private readonly ILogger<SettingsController> _logger;

    public SettingsController(AppDbContext db, ILogger<SettingsController> logger)
    {
        _db = db;
        _logger = logger;
    }

    // ── GET /api/settings ─────────────────────────────────────────────────

    [HttpGet]
    [ProducesResponseType(typeof(List<SettingsDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAll()
    {
        // Sorting by key keeps the list order stable between calls.
        List<SettingsDto> settings = await _db.AppSettings
            .AsNoTracking()
            .OrderBy(s => s.Key)
            .Select(s => new SettingsDto(s.Key, s.Value))
            .ToListAsync();

        return Ok(settings);
    }

    // ── PUT /api/settings/default-salary ─────────────────────────────────

    [HttpPut("default-salary")]
    [ProducesResponseType(typeof(SettingsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateDefaultSalary([FromBody] UpdateDefaultSalaryDto dto)
    {
        // The key is matched exactly and the row is tracked, so changing Value below is what
        // SaveChangesAsync persists.
        AppSetting? setting = await _db.AppSettings
            .FirstOrDefaultAsync(s => s.Key == "default_salary");

        if (setting is null)
        {
            _logger.LogWarning("UpdateDefaultSalary: key 'default_salary' not found in app_settings.");
            return NotFound(new { message = "Setting 'default_salary' not found." });
        }

        // The value is formatted with the invariant culture so the stored text uses a dot as
        // decimal separator on any server locale; for example, 2500.5 is stored as "2500.5", never
        // "2500,5".
        setting.Value = dto.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        await _db.SaveChangesAsync();

        _logger.LogInformation("Setting 'default_salary' updated to {Value}.", setting.Value);

        return Ok(new SettingsDto(setting.Key, setting.Value));
    }
}
