namespace ExpenseTracker.Api.Models;

public class Month
{
    public Guid Id { get; set; }
    /// <summary>
    /// Year and MonthNumber together identify the month, and export file names pad MonthNumber to
    /// two digits.
    /// </summary>
    public int Year { get; set; }
    // Stored as 1-12 so queries are human-readable in SQL
    public int MonthNumber { get; set; }
    public decimal DefaultSalary { get; set; }
    public DateTime CreatedAt { get; set; }

    public ICollection<Entry> Entries { get; set; } = new List<Entry>();
}
