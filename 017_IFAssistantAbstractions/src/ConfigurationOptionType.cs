namespace IF.Assistant.Abstractions;

/// <summary>
/// Type of configuration option for UI rendering.
/// </summary>
public enum ConfigurationOptionType
{
    /// <summary>Text input (URL, path, name, etc.)</summary>
    String,

    /// <summary>Numeric input (port, timeout, max entries)</summary>
    Integer,

    /// <summary>Toggle (verbose, debug, etc.)</summary>
    Boolean,

    /// <summary>Dropdown/select with predefined values</summary>
    Enum
}
