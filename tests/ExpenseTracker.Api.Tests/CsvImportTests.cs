/*
 * Uploads bank-statement CSV text as a multipart file to a month's import endpoint, then checks
 * both the import result and the entries the import created. The header row holds ten
 * semicolon-separated columns, and the data rows follow in the same layout.
 */
using System.Text;

namespace ExpenseTracker.Api.Tests;

[Collection("api")]
public class CsvImportTests
{
    private const string Header =
        "Date de comptabilisation;Libellé opération;Libellé simplifié;Référence;Informations complémentaires;"
        + "Type opération;Catégorie;Sous catégorie;Débit euros;Crédit euros\n";

    private readonly HttpClient _client;

    public CsvImportTests(ApiFactory factory) => _client = factory.CreateClient();

    private Task<HttpResponseMessage> ImportAsync(Guid monthId, string csv)
    {
        MultipartFormDataContent form = new();
        form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(csv)), "file", "releve.csv");
        return _client.PostAsync($"api/months/{monthId}/import-csv", form);
    }

    [Fact]
    public async Task Import_MapsDebitsCreditsAndCategories_AndReportsBadLines()
    {
        MonthDto month = await _client.CreateMonthAsync(2035, 1);
        CategoryDto transport = await _client.CreateCategoryAsync("Transport");
        CategoryDto other = await _client.CreateCategoryAsync("Autre");
        string csv = Header
            + "03/01/2035;CB RATP;RATP;;;Carte;Transports;Transport en commun;-12,50;\n"
            + "05/01/2035;VIR SEPA;VIREMENT RECU;;;Virement;Revenus;Virement reçu;;100,00\n"
            + "32/01/2035;CB X;X;;;Carte;Divers;Divers;-1,00;\n"
            + "06/01/2035;CB Y;Y;;;Carte;Divers;Divers;abc;\n"
            + "07/01/2035;CB Z;Z\n"
            + "08/01/2035;INFO;INFO;;;Info;Divers;Divers;;\n";

        ImportResultDto result = await (await ImportAsync(month.Id, csv)).ReadAsync<ImportResultDto>();

        // The last row counts neither as imported nor as an error, so only 2 + 3 = 5 of the 6 data
        // rows are reported.
        Assert.Equal((2, 3), (result.ImportedCount, result.ErrorCount));
        Assert.Equal(new[] { 4, 5, 6 }, result.Errors.Select(e => e.Line));
        List<EntryDto> entries = await _client.GetEntriesAsync(month.Id);
        // The debit -12,50 comes back as a positive EXPENSE of 12.5 and the credit as INCOME. Each
        // label is taken from the simplified-label column.
        Assert.Equal(
            new[] { ("EXPENSE", 12.5m, "RATP", transport.Id), ("INCOME", 100m, "VIREMENT RECU", other.Id) },
            entries.Select(e => (e.Type, e.Amount, e.Label!, e.CategoryId!.Value)));
    }

    [Fact]
    public async Task Import_EmptyFile_Returns400()
    {
        MonthDto month = await _client.CreateMonthAsync(2035, 2);

        HttpResponseMessage response = await ImportAsync(month.Id, "");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
