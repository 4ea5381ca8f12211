/*
 * Named, colored category that entries can point to; Entries holds the entries linked to it.
 */
namespace ExpenseTracker.Api.Models;

public class Category
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    // Hex color code e.g. "#3b82d4"
    public string Color { get; set; } = string.Empty;

    public ICollection<Entry> Entries { get; set; } = new List<Entry>();
}
