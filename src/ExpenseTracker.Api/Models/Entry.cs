namespace ExpenseTracker.Api.Models;

public class Entry
{
    public Guid Id { get; set; }
    public Guid MonthId { get; set; }
    public EntryType Type { get; set; }
    /// <summary>
    /// CSV import always stores a positive value, and Type carries the direction.
    /// </summary>
    public decimal Amount { get; set; }
    public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Null when no category matched and no "Autre" category exists.
    /// </summary>
    public Guid? CategoryId { get; set; }
    public DateOnly EntryDate { get; set; }       // date portion
    public DateTime CreatedAt { get; set; }        // used to order entries created on the same date

    public Month Month { get; set; } = null!;
    public Category? Category { get; set; }
}
