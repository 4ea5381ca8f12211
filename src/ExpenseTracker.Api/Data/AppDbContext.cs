/*
 * Maps the four entity sets and adjusts the model: Entry.Label becomes nullable, and one settings
 * row with a fixed Id is seeded. Program builds the schema from this model, and the seed row is
 * written at that point.
 */
using ExpenseTracker.Api.Models;
using Microsoft.EntityFrameworkCore;

namespace ExpenseTracker.Api.Data;

public class AppDbContext : DbContext
{
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    /// <summary>
    /// Each property calls Set&lt;T&gt;() on every access instead of holding a field.
    /// </summary>
    public DbSet<Month> Months => Set<Month>();
    public DbSet<Entry> Entries => Set<Entry>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // CreateEntryDto and UpdateEntryDto allow an entry without a label
        modelBuilder.Entity<Entry>().Property(e => e.Label).IsRequired(false);

        // SettingsController.UpdateDefaultSalary expects this row to exist
        modelBuilder.Entity<AppSetting>().HasData(new AppSetting
        {
            Id = new Guid("5f0c7d2e-8a4b-4c1e-9d3f-2b6a1e0c4d71"),
            Key = "default_salary",
            Value = "0"
        });
    }
}
