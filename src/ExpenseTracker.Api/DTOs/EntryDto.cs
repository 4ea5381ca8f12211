/*
 * Records for money entries and bulk-import results; the read shape adds the ids, category name
 * and creation time that create and update omit.
 */
using System;
using System.Collections.Generic;

namespace ExpenseTracker.Api.DTOs
{
    public record EntryDto(
        Guid Id,
        Guid MonthId,
        string Type,
        decimal Amount,
        string? Label,
        Guid? CategoryId,
        string? CategoryName,
        DateOnly EntryDate,
        DateTime CreatedAt
    );

    public record CreateEntryDto(
        string Type,
        decimal Amount,
        string? Label,
        Guid? CategoryId,
        DateOnly EntryDate
    );

    public record UpdateEntryDto(
        string Type,
        decimal Amount,
        string? Label,
        Guid? CategoryId,
        DateOnly EntryDate
    );

    public record ImportErrorDto(int Line, string Message);

    /// <summary>
    /// ErrorCount is a separate field from Errors; nothing in the record ties the two together.
    /// </summary>
    public record ImportResultDto(
        int ImportedCount,
        int ErrorCount,
        List<ImportErrorDto> Errors
    );
}
