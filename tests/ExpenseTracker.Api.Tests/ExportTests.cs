/*
 * Downloads a month's Excel export and reads it back with OfficeOpenXml's ExcelPackage. The test
 * checks the file name, the header row of the "Saisies" sheet, the entry rows and the totals.
 */
using OfficeOpenXml;

namespace ExpenseTracker.Api.Tests;

[Collection("api")]
public class ExportTests
{
    private readonly HttpClient _client;

    public ExportTests(ApiFactory factory) => _client = factory.CreateClient();

    [Fact]
    public async Task Export_WritesHeaderEntriesInDateOrderAndTotals()
    {
        MonthDto month = await _client.CreateMonthAsync(2034, 2, 1000m);
        // Cinéma is posted before Pain but dated later, so rows 3 and 4 show that the export sorts
        // by date.
        await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 25m, "Cinéma", null, new DateOnly(2034, 2, 10)));
        await _client.PostEntryAsync(month.Id, new CreateEntryDto("EXPENSE", 15m, "Pain", null, new DateOnly(2034, 2, 5)));

        HttpResponseMessage response = await _client.GetAsync($"api/months/{month.Id}/export-excel");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("suivi-02-2034.xlsx", response.Content.Headers.ContentDisposition!.FileName);
        using ExcelPackage package = new(await response.Content.ReadAsStreamAsync());
        ExcelWorksheet sheet = package.Workbook.Worksheets["Saisies"];
        // Reads cells A to E of one row as raw values; dates come back as text and amounts as
        // double.
        object[] Row(int row) => Enumerable.Range(1, 5).Select(col => sheet.Cells[row, col].Value).ToArray();
        Assert.Equal(new object[] { "Date", "Type", "Libellé", "Catégorie", "Montant (€)" }, Row(1));
        Assert.Equal(new object[] { "2034-02-01", "INCOME", "Salaire", "", 1000d }, Row(2));
        Assert.Equal(new[] { "2034-02-05", "2034-02-10" }, new[] { sheet.Cells[3, 1].Value, sheet.Cells[4, 1].Value });
        // Row 5 is not checked. Income is the 1000 salary, and expenses are 25 + 15 = 40.
        Assert.Equal(new object?[] { null, null, "Total Entrées", null, 1000d }, Row(6));
        Assert.Equal(new object?[] { null, null, "Total Dépenses", null, 40d }, Row(7));
    }
}
