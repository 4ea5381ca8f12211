/*
 * Category data records; the create shape omits the id.
 */
namespace ExpenseTracker.Api.DTOs
{
    public record CategoryDto(Guid Id, string Name, string Color);

    public record CreateCategoryDto(string Name, string Color);
}
