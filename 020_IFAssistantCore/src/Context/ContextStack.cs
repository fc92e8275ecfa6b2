using IF.Assistant.Abstractions.Context;
using System.Text;

namespace IF.Assistant.Core.Context;

/// <summary>
/// Core ephemeral context service managing the context stack.
/// </summary>
/// <remarks>
/// <para>
/// The ContextStack provides a layered approach to context injection:
/// </para>
/// <list type="bullet">
/// <item><description>Base layer: The agent's core system prompt (immutable)</description></item>
/// <item><description>Ephemeral layers: Contextual information that can be pushed/popped</description></item>
/// </list>
/// <para>
/// This is analogous to a session middleware stack or thread-local context:
/// each process call starts from the base prompt with all current context layers applied.
/// </para>
/// <para>
/// Context is organized into categories (Behavioral, Situational, Environmental) and
/// rendered in order of specificity, with Environmental having highest priority.
/// </para>
/// </remarks>
public sealed class ContextStack
{
    /// <summary>
    /// Every access to _entries goes through _lock, including reads, and the public members copy or
    /// aggregate before releasing it.
    /// </summary>
    private readonly List<ContextEntry> _entries = new();
    private readonly object _lock = new();
    private readonly EphemeralContextOptions _options;
    private readonly string _basePrompt;
    /// <summary>
    /// Version rises once per successful Push, Pop or Clear. It does not change when entries expire
    /// or when a Pop or Clear finds nothing to remove.
    /// </summary>
    private long _version;

    /// <summary>
    /// Creates a new ContextStack with the specified base system prompt.
    /// </summary>
    /// <param name="baseSystemPrompt">The core system prompt that is always present.</param>
    /// <param name="options">Configuration for how context is rendered.</param>
    public ContextStack(string baseSystemPrompt, EphemeralContextOptions? options = null)
    {
        _basePrompt = baseSystemPrompt ?? string.Empty;
        _options = options ?? new EphemeralContextOptions();
    }

    /// <summary>
    /// Gets the base system prompt (always included first).
    /// </summary>
    public string BasePrompt => _basePrompt;

    /// <summary>
    /// Gets the current context version. Incremented on each mutation.
    /// Useful for cache invalidation.
    /// </summary>
    public long Version
    {
        get
        {
            lock (_lock)
            {
                return _version;
            }
        }
    }

    /// <summary>
    /// Gets the number of active context layers.
    /// </summary>
    public int Count
    {
        get
        {
            lock (_lock)
            {
                return _entries.Count;
            }
        }
    }

    /// <summary>
    /// Gets the total character length of all context entries (excludes base prompt).
    /// </summary>
    public int TotalLength
    {
        get
        {
            lock (_lock)
            {
                // This is recomputed on each call by summing the entries, with no cached total.
                return _entries.Sum(e => e.Content.Length);
            }
        }
    }

    /// <summary>
    /// Pushes a new ephemeral context layer onto the stack.
    /// </summary>
    /// <param name="key">Optional key for named context. Overwrites existing key if present.</param>
    /// <param name="content">The context content.</param>
    /// <param name="category">The ephemeral context category.</param>
    /// <returns>The unique ID of the pushed context entry.</returns>
    /// <exception cref="ArgumentException">Thrown if content is empty.</exception>
    /// <exception cref="InvalidOperationException">Thrown if limits would be exceeded.</exception>
    public string Push(string? key, string content, ContextCategory category = ContextCategory.Situational)
    {
        // Null and "" are both rejected. Whitespace-only content is accepted.
        if (string.IsNullOrEmpty(content))
        {
            throw new ArgumentException("Context content cannot be empty.", nameof(content));
        }

        lock (_lock)
        {
            // Check auto-expiry first
            RemoveExpiredEntries();

            // If key provided, remove existing entry with same key
            if (!string.IsNullOrEmpty(key))
            {
                // Removing the old keyed entry first lets a replacement fit when the stack is
                // full. If a limit check below then throws, the old entry stays removed.
                var existingIndex = _entries.FindIndex(e => e.Key == key);
                if (existingIndex >= 0)
                {
                    _entries.RemoveAt(existingIndex);
                }
            }

            // Check limits
            if (_entries.Count >= _options.MaxLayers)
            {
                throw new InvalidOperationException(
                    $"Cannot add context: maximum layers ({_options.MaxLayers}) would be exceeded.");
            }

            // Example: with MaxTotalLength 100 and 90 characters stored, an 11-character push
            // fails (101 > 100) and a 10-character push succeeds.
            var currentLength = _entries.Sum(e => e.Content.Length);
            if (currentLength + content.Length > _options.MaxTotalLength)
            {
                throw new InvalidOperationException(
                    $"Cannot add context: maximum total length ({_options.MaxTotalLength}) would be exceeded.");
            }

            var entry = new ContextEntry(
                Id: Guid.NewGuid().ToString("N"),
                Key: key,
                Content: content,
                Category: category,
                Added: DateTime.UtcNow);

            _entries.Add(entry);
            _version++;
            return entry.Id;
        }
    }

    /// <summary>
    /// Removes a context layer from the stack.
    /// </summary>
    /// <param name="keyOrId">
    /// The key or ID of the context to remove.
    /// If null, removes the most recently added context.
    /// </param>
    /// <returns>True if a context was removed, false if not found.</returns>
    public bool Pop(string? keyOrId = null)
    {
        lock (_lock)
        {
            if (_entries.Count == 0)
            {
                return false;
            }

            if (keyOrId == null)
            {
                // Remove most recent
                _entries.RemoveAt(_entries.Count - 1);
                _version++;
                return true;
            }

            // Find by key or ID (search from end for most recent match)
            var index = _entries.FindLastIndex(e => e.Key == keyOrId || e.Id == keyOrId);
            if (index >= 0)
            {
                _entries.RemoveAt(index);
                _version++;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Clears all ephemeral context, leaving only the base prompt.
    /// </summary>
    public void Clear()
    {
        lock (_lock)
        {
            if (_entries.Count > 0)
            {
                _entries.Clear();
                _version++;
            }
        }
    }

    /// <summary>
    /// Gets a snapshot of all current context entries.
    /// </summary>
    public IReadOnlyList<(string Id, string? Key, string Content, ContextCategory Category, DateTime Added)> GetEntries()
    {
        lock (_lock)
        {
            // This returns a copy, so later pushes or pops do not change a list already handed
            // out.
            return _entries.Select(e => (e.Id, e.Key, e.Content, e.Category, e.Added)).ToList().AsReadOnly();
        }
    }

    /// <summary>
    /// Builds the complete system prompt with all ephemeral context layers.
    /// </summary>
    /// <returns>The rendered system prompt.</returns>
    public string BuildFullPrompt()
    {
        lock (_lock)
        {
            // Expiry is applied here too, so an entry older than AutoExpiry never reaches the
            // prompt even if nothing was pushed since.
            RemoveExpiredEntries();

            if (_entries.Count == 0)
            {
                return _basePrompt;
            }

            // Sort by: Category (Behavioral first), then by Added time within category
            var sortedEntries = _entries
                .OrderBy(e => e.Category)
                .ThenBy(e => e.Added)
                .ToList();

            var sb = new StringBuilder(_basePrompt);
            sb.AppendLine();
            sb.AppendLine();

            // Any format value without a case leaves only the base prompt and two line breaks,
            // followed by the persona block if set.
            switch (_options.Format)
            {
                case ContextFormat.Markdown:
                    AppendMarkdownFormat(sb, sortedEntries);
                    break;
                case ContextFormat.Xml:
                    AppendXmlFormat(sb, sortedEntries);
                    break;
                case ContextFormat.Raw:
                    // The Raw format writes the contents one per line, with no headers or category
                    // markers.
                    foreach (var entry in sortedEntries)
                    {
                        sb.AppendLine(entry.Content);
                    }
                    break;
            }

            // Persona reinforcement at the END for recency bias exploitation
            if (!string.IsNullOrEmpty(_options.PersonaDirective))
            {
                sb.AppendLine();
                sb.AppendLine("<!-- PERSONA REINFORCEMENT (auto-injected) -->");
                sb.AppendLine(_options.PersonaDirective);
            }

            return sb.ToString();
        }
    }

    // ─────────────────── Private Formatting Methods ───────────────────

    private void AppendMarkdownFormat(StringBuilder sb, List<ContextEntry> entries)
    {
        sb.AppendLine("## " + _options.SectionHeader);
        sb.AppendLine();

        var behavioral = entries.Where(e => e.Category == ContextCategory.Behavioral).ToList();
        var situational = entries.Where(e => e.Category == ContextCategory.Situational).ToList();
        var environmental = entries.Where(e => e.Category == ContextCategory.Environmental).ToList();

        if (behavioral.Count > 0)
        {
            sb.AppendLine("### Behavioral");
            foreach (var entry in behavioral)
            {
                sb.AppendLine(entry.Content);
            }
            sb.AppendLine();
        }

        if (situational.Count > 0)
        {
            sb.AppendLine("### Situational");
            foreach (var entry in situational)
            {
                sb.AppendLine(entry.Content);
            }
            sb.AppendLine();
        }

        if (environmental.Count > 0)
        {
            sb.AppendLine("### Environmental (highest priority)");
            foreach (var entry in environmental)
            {
                sb.AppendLine(entry.Content);
            }
            sb.AppendLine();
        }
    }

    /// <summary>
    /// Each category element is written only when it has entries. An empty category produces no
    /// empty tag.
    /// </summary>
    private static void AppendXmlFormat(StringBuilder sb, List<ContextEntry> entries)
    {
        sb.AppendLine("<ephemeral-context>");

        var behavioral = entries.Where(e => e.Category == ContextCategory.Behavioral).ToList();
        var situational = entries.Where(e => e.Category == ContextCategory.Situational).ToList();
        var environmental = entries.Where(e => e.Category == ContextCategory.Environmental).ToList();

        if (behavioral.Count > 0)
        {
            sb.AppendLine("  <behavioral>");
            foreach (var entry in behavioral)
            {
                AppendXmlEntry(sb, entry, "    ");
            }
            sb.AppendLine("  </behavioral>");
        }

        if (situational.Count > 0)
        {
            sb.AppendLine("  <situational>");
            foreach (var entry in situational)
            {
                AppendXmlEntry(sb, entry, "    ");
            }
            sb.AppendLine("  </situational>");
        }

        if (environmental.Count > 0)
        {
            sb.AppendLine("  <environmental priority=\"highest\">");
            foreach (var entry in environmental)
            {
                AppendXmlEntry(sb, entry, "    ");
            }
            sb.AppendLine("  </environmental>");
        }

        sb.AppendLine("</ephemeral-context>");
    }

    private static void AppendXmlEntry(StringBuilder sb, ContextEntry entry, string indent)
    {
        if (!string.IsNullOrEmpty(entry.Key))
        {
            // Keyed entries get named XML elements
            var safeKey = SanitizeXmlName(entry.Key);
            // Content goes inside CDATA so it is not escaped. Only the key is reshaped into an
            // element name.
            sb.AppendLine($"{indent}<{safeKey}><![CDATA[{entry.Content}]]></{safeKey}>");
        }
        else
        {
            // Unkeyed entries get generic context elements
            var escapedId = System.Security.SecurityElement.Escape(entry.Id) ?? entry.Id;
            sb.AppendLine($"{indent}<context id=\"{escapedId}\"><![CDATA[{entry.Content}]]></context>");
        }
    }

    /// <summary>
    /// Example: "user name" becomes "username", "1st" becomes "_1st", and "!!" becomes "_".
    /// </summary>
    private static string SanitizeXmlName(string name)
    {
        // XML element names must start with letter or underscore; only
        // letters, digits, hyphens and underscores are kept
        var sb = new StringBuilder(name.Length);
        foreach (var c in name)
        {
            if (char.IsLetterOrDigit(c) || c == '-' || c == '_')
            {
                sb.Append(c);
            }
        }

        var result = sb.ToString();
        // An empty result or a leading digit or hyphen is prefixed with "_" to make it a legal
        // element name.
        if (result.Length == 0 || (!char.IsLetter(result[0]) && result[0] != '_'))
        {
            result = "_" + result;
        }

        return result;
    }

    /// <summary>
    /// Removes context entries older than AutoExpiry duration.
    /// Called internally before pushing and before building the prompt.
    /// </summary>
    private void RemoveExpiredEntries()
    {
        // A null AutoExpiry turns expiry off entirely. The caller must already hold _lock.
        if (!_options.AutoExpiry.HasValue)
        {
            return;
        }

        // Example: with a 10-minute AutoExpiry, at 12:00 UTC an entry added at 11:49 is removed
        // and one added at 11:51 is kept.
        var cutoff = DateTime.UtcNow - _options.AutoExpiry.Value;
        _entries.RemoveAll(e => e.Added < cutoff);
    }
}
