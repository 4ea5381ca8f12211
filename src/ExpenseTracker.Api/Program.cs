/*
 * Registers controllers, a PostgreSQL-backed AppDbContext with snake_case naming, and the two
 * scoped services. It then creates the database schema before serving any request and starts the
 * web host.
 */
using ExpenseTracker.Api.Data;
using ExpenseTracker.Api.Services;
using Microsoft.EntityFrameworkCore;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddDbContext<AppDbContext>(options => options
    .UseNpgsql(builder.Configuration.GetConnectionString("Default"))
    .UseSnakeCaseNamingConvention());
builder.Services.AddScoped<CsvImportService>();
builder.Services.AddScoped<ExportService>();

WebApplication app = builder.Build();

// A scope is needed because AppDbContext is registered as scoped. EnsureCreated leaves an existing
// database as it is and only builds a missing one.
using (IServiceScope scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();
}

app.MapControllers();
app.Run();

public partial class Program { }
