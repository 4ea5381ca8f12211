/*
 * Checks the settings list, the default-salary update and category creation against the shared
 * test database.
 */
namespace ExpenseTracker.Api.Tests;

[Collection("api")]
public class SettingsAndCategoriesTests
{
    private readonly HttpClient _client;

    public SettingsAndCategoriesTests(ApiFactory factory) => _client = factory.CreateClient();

    [Fact]
    public async Task Settings_ListDefaultSalaryFromTheFirstStart()
    {
        List<SettingsDto> settings = (await _client.GetFromJsonAsync<List<SettingsDto>>("api/settings"))!;

        // Only the key is checked, because the update test in this class uses the same database
        // and may already have replaced the seeded value.
        Assert.Contains(settings, s => s.Key == "default_salary");
    }

    [Fact]
    public async Task UpdateDefaultSalary_StoresInvariantValue()
    {
        HttpResponseMessage response = await _client.PutAsJsonAsync("api/settings/default-salary", new UpdateDefaultSalaryDto(2750.5m));
        List<SettingsDto> settings = (await _client.GetFromJsonAsync<List<SettingsDto>>("api/settings"))!;

        // The value is stored as the text "2750.5" with a dot as decimal separator, and the PUT
        // answers with the stored key and value.
        Assert.Equal(new SettingsDto("default_salary", "2750.5"), await response.ReadAsync<SettingsDto>());
        Assert.Contains(new SettingsDto("default_salary", "2750.5"), settings);
    }

    [Fact]
    public async Task Categories_CreatedOneIsListedWithItsId()
    {
        HttpResponseMessage response = await _client.PostAsJsonAsync("api/categories", new CreateCategoryDto("Santé", "#10b981"));
        CategoryDto created = await response.ReadAsync<CategoryDto>();

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The category returned by the POST, including its id, must appear in the full list.
        Assert.Contains(created, (await _client.GetFromJsonAsync<List<CategoryDto>>("api/categories"))!);
    }
}
