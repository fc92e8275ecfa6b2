using System.Text;
using IF.AI.Assistant.Abstractions.Memory;

namespace IF.AI.Assistant.Core.Security;

/// <summary>Cleans and bounds text before it is stored in user memory.</summary>
public static class ContentValidator
{
    public const int MaxContentLength = 2000;

    /// <summary>Drops control characters other than line breaks and tabs, and trims.</summary>
    public static string Sanitize(string? content)
    {
        if (string.IsNullOrEmpty(content))
            return string.Empty;
        var sb = new StringBuilder(content.Length);
        foreach (var c in content)
        {
            if (!char.IsControl(c) || c is '\n' or '\r' or '\t')
                sb.Append(c);
        }
        return sb.ToString().Trim();
    }

    /// <summary>Null when the content may be stored; otherwise the rejection to return.</summary>
    public static MemoryWriteResult? Validate(string? content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return MemoryWriteResult.Fail(MemoryWriteError.ContentRejected, "Content is empty.");
        if (content.Length > MaxContentLength)
            return MemoryWriteResult.Fail(MemoryWriteError.ContentRejected,
                $"Content is {content.Length} characters; the limit is {MaxContentLength}.");
        return null;
    }
}
