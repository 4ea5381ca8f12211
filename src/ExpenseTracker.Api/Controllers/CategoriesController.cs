/*
 * Serves the category list and category creation over HTTP through the request's AppDbContext.
 * GetAll sorts and projects inside the database query, and Create stores a new row, logs it and
 * answers 201 with the same three fields that GetAll returns.
 */
using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.DTOs;
using ExpenseTracker.Api.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ExpenseTracker.Api.Controllers;

[ApiController]
[Route("api/categories")]
[Produces("application/json")]
public class CategoriesController : ControllerBase
{
    private readonly AppDbContext _db;
    private readonly ILogger<CategoriesController> _logger;

    public CategoriesController(AppDbContext db, ILogger<CategoriesController> logger)
    {
        _db = db;
        _logger = logger;
    }

    // ── GET /api/categories ───────────────────────────────────────────────

    [HttpGet]
    [ProducesResponseType(typeof(List<CategoryDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAll()
    {
        // AsNoTracking is used because the rows are only read. OrderBy and Select run in SQL, so
        // only Id, Name and Color come back, already sorted by name.
        List<CategoryDto> categories = await _db.Categories
            .AsNoTracking()
            .OrderBy(c => c.Name)
            .Select(c => new CategoryDto(c.Id, c.Name, c.Color))
            .ToListAsync();

        return Ok(categories);
    }

    // ── POST /api/categories ──────────────────────────────────────────────

    [HttpPost]
    [ProducesResponseType(typeof(CategoryDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> Create([FromBody] CreateCategoryDto dto)
    {
        // The Id is generated here rather than by the database, so the log line and the response
        // know it without reloading the row.
        Category category = new()
        {
            Id = Guid.NewGuid(),
            Name = dto.Name,
            Color = dto.Color
        };

        _db.Categories.Add(category);
        // The save comes before logging and replying, so a failing save throws and produces
        // neither the log line nor the 201.
        await _db.SaveChangesAsync();

        _logger.LogInformation("Category {Name} created with id {Id}.", category.Name, category.Id);

        CategoryDto result = new(category.Id, category.Name, category.Color);

        // The Location header points at GetAll's list route with no route values, and the body
        // carries the new DTO.
        return CreatedAtAction(nameof(GetAll), result);
    }
}
