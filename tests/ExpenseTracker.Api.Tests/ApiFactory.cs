/*
 * Provides the shared test host and the HTTP helpers the tests call. ApiFactory points the app's
 * Default connection string at the test database, so Program's EnsureCreated builds its schema and
 * seed row there. The "api" collection makes xUnit share one factory across every test class
 * tagged with it, so all of those classes share one database. The helpers wrap the month, category
 * and entry endpoints.
 */
using ExpenseTracker.Api.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;

namespace ExpenseTracker.Api.Tests;

/// <summary>
/// Starts the program on its own PostgreSQL database, dropped first so that the program's start creates it afresh.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    private const string ConnectionString =
        "Host=localhost;Port=5432;Database=expense_tracker_test;Username=postgres;Password=postgres";

    public ApiFactory()
    {
        using AppDbContext db = new(new DbContextOptionsBuilder<AppDbContext>().UseNpgsql(ConnectionString).Options);
        db.Database.EnsureDeleted();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("ConnectionStrings:Default", ConnectionString);
}

/// <summary>
/// Test classes tagged [Collection("api")] run one after another on this single fixture instead of
/// in parallel.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory> { }

public static class ApiClientExtensions
{
    /// <summary>
    /// The result is null-forgiving: a body that deserializes to null is still returned as null
    /// despite the non-null type.
    /// </summary>
    public static async Task<T> ReadAsync<T>(this HttpResponseMessage response)
        => (await response.Content.ReadFromJsonAsync<T>())!;

    public static async Task<MonthDto> CreateMonthAsync(this HttpClient client, int year, int month, decimal salary = 0m)
    {
        HttpResponseMessage response = await client.PostAsJsonAsync("api/months", new CreateMonthDto(year, month, salary));
        // The calling test fails at once if the month was not created, for example with a 409 for
        // a year and month already in use.
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return await response.ReadAsync<MonthDto>();
    }

    /// <summary>
    /// Unlike CreateMonthAsync, this helper does not check the status, and every category it
    /// creates gets the same color.
    /// </summary>
    public static async Task<CategoryDto> CreateCategoryAsync(this HttpClient client, string name)
        => await (await client.PostAsJsonAsync("api/categories", new CreateCategoryDto(name, "#3b82d4"))).ReadAsync<CategoryDto>();

    public static async Task<HttpResponseMessage> PostEntryAsync(this HttpClient client, Guid monthId, CreateEntryDto entry)
        => await client.PostAsJsonAsync($"api/months/{monthId}/entries", entry);

    public static async Task<List<EntryDto>> GetEntriesAsync(this HttpClient client, Guid monthId)
        => (await client.GetFromJsonAsync<List<EntryDto>>($"api/months/{monthId}/entries"))!;
}
