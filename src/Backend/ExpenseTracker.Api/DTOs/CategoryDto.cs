namespace ExpenseTracker.Api.DTOs
{
    public record CreateCategoryDto(string Name, string Color);
}
