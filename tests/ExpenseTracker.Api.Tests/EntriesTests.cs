/*
 * Exercises the entry endpoints: listing and creation under a month, and update and delete at
 * api/entries/{id}. Each test works in its own month of 2033, so other tests' rows in the shared
 * database never show up in its lists.
 */
namespace ExpenseTracker.Api.Tests;

[Collection("api")]
public class EntriesTests
{
    private readonly HttpClient _client;

    public EntriesTests(ApiFactory factory) => _client = factory.CreateClient();

    [Fact]
    public async Task GetAll_OrdersByDateThenCreation_WithCategoryName()
    {
        MonthDto month = await _client.CreateMonthAsync(2033, 1);
        CategoryDto food = await _client.CreateCategoryAsync("Alimentation");
        DateOnly fifth = new(2033, 1, 5);

        // Courses is posted before Pain with the same date, and Remboursement is posted with an
        // earlier date. The expected order can therefore only come from sorting by date and then
        // by the order in which entries were added.
        HttpResponseMessage created = await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 42.5m, "Courses", food.Id, fifth));
        await _client.PostEntryAsync(month.Id, new CreateEntryDto("INCOME", 10m, "Remboursement", null, new DateOnly(2033, 1, 2)));
        await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 8m, "Pain", null, fifth));

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // The create response already resolves the category's name, not just its id.
        Assert.Equal("Alimentation", (await created.ReadAsync<EntryDto>()).CategoryName);
        List<EntryDto> entries = await _client.GetEntriesAsync(month.Id);
        Assert.Equal(new[] { "Remboursement", "Courses", "Pain" }, entries.Select(e => e.Label));
        Assert.Equal("Alimentation", entries[1].CategoryName);
    }

    [Fact]
    public async Task Create_ChecksMonthTypeAndCategory_AndAcceptsNoLabel()
    {
        MonthDto month = await _client.CreateMonthAsync(2033, 2);
        DateOnly date = new(2033, 2, 3);

        HttpResponseMessage wrongType = await _client.PostEntryAsync(month.Id, new CreateEntryDto("WRONG", 1m, "x", null, date));
        HttpResponseMessage unknownCategory = await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 1m, "x", Guid.NewGuid(), date));
        HttpResponseMessage unknownMonth = await _client.PostEntryAsync(Guid.NewGuid(), new CreateEntryDto("EXPENSE", 1m, "x", null, date));
        HttpResponseMessage noLabel = await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 1m, null, null, date));

        // A bad type or an unknown category is a 400, while an unknown month in the route is a
        // 404. The null label is accepted because AppDbContext makes Label optional.
        Assert.Equal(HttpStatusCode.BadRequest, wrongType.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, unknownCategory.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, unknownMonth.StatusCode);
        Assert.Equal(HttpStatusCode.Created, noLabel.StatusCode);
        // Only the post without a label was stored; the three rejected posts added nothing.
        Assert.Null(Assert.Single(await _client.GetEntriesAsync(month.Id)).Label);
    }

    [Fact]
    public async Task Update_ChangesFields_Or400ForWrongType_Or404()
    {
        MonthDto month = await _client.CreateMonthAsync(2033, 3);
        CategoryDto leisure = await _client.CreateCategoryAsync("Loisirs");
        EntryDto entry = await (await _client.PostEntryAsync(month.Id,
            new CreateEntryDto("INCOME", 5m, "Avant", null, new DateOnly(2033, 3, 1)))).ReadAsync<EntryDto>();
        UpdateEntryDto update = new("EXPENSE", 19.9m, "Cinéma", leisure.Id, new DateOnly(2033, 3, 20));

        // The with expression copies the valid update and changes only Type, so this 400 comes
        // from the type alone.
        HttpResponseMessage wrongType = await _client.PutAsJsonAsync($"api/entries/{entry.Id}", update with { Type = "WRONG" });
        HttpResponseMessage unknown = await _client.PutAsJsonAsync($"api/entries/{Guid.NewGuid()}", update);
        // The valid update changes every field, including turning INCOME into EXPENSE and moving
        // the date within the month.
        EntryDto updated = await (await _client.PutAsJsonAsync($"api/entries/{entry.Id}", update)).ReadAsync<EntryDto>();

        Assert.Equal(HttpStatusCode.BadRequest, wrongType.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal(("EXPENSE", 19.9m, "Cinéma", "Loisirs", new DateOnly(2033, 3, 20)),
            (updated.Type, updated.Amount, updated.Label, updated.CategoryName, updated.EntryDate));
        Assert.Equal("Cinéma", Assert.Single(await _client.GetEntriesAsync(month.Id)).Label);
    }

    [Fact]
    public async Task Delete_Returns204_Then404()
    {
        MonthDto month = await _client.CreateMonthAsync(2033, 4, 1000m);
        // The only entry is the salary income that month creation adds for a salary of 1000.
        EntryDto salary = Assert.Single(await _client.GetEntriesAsync(month.Id));

        HttpResponseMessage deleted = await _client.DeleteAsync($"api/entries/{salary.Id}");
        // A second delete of the same id finds nothing and returns 404.
        HttpResponseMessage again = await _client.DeleteAsync($"api/entries/{salary.Id}");

        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, again.StatusCode);
        Assert.Empty(await _client.GetEntriesAsync(month.Id));
    }
}
