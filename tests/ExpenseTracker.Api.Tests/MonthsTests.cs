/*
 * Checks month creation, listing and summary through api/months, including the automatic salary
 * entry, the rule against duplicate months and the totals. Every test class shares the database,
 * so each test here uses year and month pairs that no other test uses.
 */
namespace ExpenseTracker.Api.Tests;

[Collection("api")]
public class MonthsTests
{
    private readonly HttpClient _client;

    public MonthsTests(ApiFactory factory) => _client = factory.CreateClient();

    [Fact]
    public async Task Create_AddsSalaryIncomeOnTheFirst_OnlyWhenSalaryIsPositive()
    {
        MonthDto withSalary = await _client.CreateMonthAsync(2030, 3, 2500m);
        // CreateMonthAsync defaults the salary to 0, so this month gets no salary entry.
        MonthDto withoutSalary = await _client.CreateMonthAsync(2030, 4);

        EntryDto salary = Assert.Single(await _client.GetEntriesAsync(withSalary.Id));
        Assert.Equal(("INCOME", 2500m, "Salaire", new DateOnly(2030, 3, 1)),
            (salary.Type, salary.Amount, salary.Label, salary.EntryDate));
        Assert.Empty(await _client.GetEntriesAsync(withoutSalary.Id));
    }

    [Fact]
    public async Task Create_SameYearAndMonthTwice_Returns409()
    {
        await _client.CreateMonthAsync(2030, 5);

        // The request is posted directly instead of through CreateMonthAsync, which would assert a
        // 201.
        HttpResponseMessage response = await _client.PostAsJsonAsync("api/months", new CreateMonthDto(2030, 5, 0m));

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
    }

    [Fact]
    public async Task GetAll_ListsNewestFirst()
    {
        MonthDto older = await _client.CreateMonthAsync(2029, 12);
        // The months are created out of order, so the expected order can only come from sorting
        // with the newest year and month first.
        MonthDto newest = await _client.CreateMonthAsync(2031, 6);
        MonthDto middle = await _client.CreateMonthAsync(2031, 1);

        List<MonthDto> months = (await _client.GetFromJsonAsync<List<MonthDto>>("api/months"))!;

        Assert.Equal(new[] { newest.Id, middle.Id, older.Id },
            months.Select(m => m.Id).Where(id => id == older.Id || id == newest.Id || id == middle.Id));
    }

    [Fact]
    public async Task GetSummary_GivesTotalsAndBalance_And404ForUnknownMonth()
    {
        MonthDto month = await _client.CreateMonthAsync(2032, 1, 2000m);
        await _client.PostEntryAsync(month.Id, new CreateEntryDto("INCOME", 100m, "Prime", null, new DateOnly(2032, 1, 9)));
        await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 300.5m, "Loyer", null, new DateOnly(2032, 1, 3)));

        MonthSummaryDto summary = (await _client.GetFromJsonAsync<MonthSummaryDto>($"api/months/{month.Id}/summary"))!;
        HttpResponseMessage unknown = await _client.GetAsync($"api/months/{Guid.NewGuid()}/summary");

        // Income is the 2000 salary + 100 = 2100, and the balance is 2100 - 300.5 = 1799.5.
        Assert.Equal((2100m, 300.5m, 1799.5m), (summary.TotalIncome, summary.TotalExpense, summary.Balance));
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }
}
