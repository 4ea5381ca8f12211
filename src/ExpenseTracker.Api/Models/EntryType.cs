/*
 * Names the two entry kinds that month summaries total separately.
 */
namespace ExpenseTracker.Api.Models;

public enum EntryType { INCOME, EXPENSE }
