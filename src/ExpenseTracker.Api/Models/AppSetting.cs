namespace ExpenseTracker.Api.Models;

/// <summary>
/// Generic key-value store used to persist app-level settings that must survive restarts.
/// </summary>
public class AppSetting
{
    public Guid Id { get; set; }
    /// <summary>
    /// Both strings default to empty, so a new instance never holds null.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
