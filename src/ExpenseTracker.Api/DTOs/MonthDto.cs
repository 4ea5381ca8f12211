/*
 * Immutable records that carry month, monthly-summary and settings data through the API, with no
 * logic of their own.
 */
namespace ExpenseTracker.Api.DTOs;

public record MonthDto(
    Guid Id,
    int Year,
    int MonthNumber,
    decimal DefaultSalary,
    DateTime CreatedAt
);

/// <summary>
/// The month field here is named Month, while MonthDto and MonthSummaryDto call it MonthNumber.
/// </summary>
public record CreateMonthDto(
    int Year,
    int Month,
    decimal DefaultSalary
);

public record MonthSummaryDto(
    Guid MonthId,
    int Year,
    int MonthNumber,
    decimal TotalIncome,
    decimal TotalExpense,
    decimal Balance
);

public record SettingsDto(
    string Key,
    string Value
);

public record UpdateDefaultSalaryDto(
    decimal Value
);
