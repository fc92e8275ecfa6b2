/*
 * Keeps an ordered list of context entries layered over a base system prompt and renders them into
 * one prompt string. Push validates and appends an entry, replacing any entry with the same key,
 * and returns a generated id; Pop, Clear and age-based expiry remove entries. BuildFullPrompt
 * groups the surviving entries by category and writes them after the base prompt in Markdown, XML
 * or plain form, optionally followed by a persona directive. Every read and write of the list goes
 * through the single _lock object.
 */
using System.Text;
using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Thread-safe stack-based ephemeral context manager.
/// </summary>
public sealed class ContextStack
{
    private readonly string _basePrompt;
    private readonly EphemeralContextOptions _options;
    private readonly List<ContextEntry> _entries = new();
    private readonly object _lock = new();
    /// <summary>
    /// Incremented by each successful Push, by each Pop that removes something, and by Clear on a
    /// non-empty list. Expiry removal does not change it.
    /// </summary>
    private long _version;

    public ContextStack(string baseSystemPrompt, EphemeralContextOptions? options = null)
    {
        // A null base prompt becomes empty and null options become defaults, so later code never
        // has to null-check either.
        _basePrompt = baseSystemPrompt ?? string.Empty;
        _options = options ?? new EphemeralContextOptions();
    }

    public string BasePrompt => _basePrompt;
    public long Version
    {
        get { lock (_lock) return _version; }
    }
    public int Count
    {
        get { lock (_lock) return _entries.Count; }
    }
    public int TotalLength
    {
        // Recomputed on every read by summing content lengths. Expired entries still count here
        // until a Push or BuildFullPrompt prunes them.
        get { lock (_lock) return _entries.Sum(e => e.Content.Length); }
    }

    public string Push(string? key, string content, ContextCategory category = ContextCategory.Situational)
    {
        if (string.IsNullOrEmpty(content))
            throw new ArgumentException("Context content cannot be empty.", nameof(content));

        lock (_lock)
        {
            // Expired entries are pruned first so they do not count against the layer and length
            // limits below.
            RemoveExpiredEntries();

            if (!string.IsNullOrEmpty(key))
            {
                // A keyed push replaces the earlier entry with that key. Because removal happens
                // before the limit checks, the replaced entry frees its layer and its length. If a
                // check then throws, the old entry stays removed.
                var existingIdx = _entries.FindIndex(e => e.Key == key);
                if (existingIdx >= 0)
                    _entries.RemoveAt(existingIdx);
            }

            if (_entries.Count >= _options.MaxLayers)
                throw new InvalidOperationException($"Cannot add context: maximum layers ({_options.MaxLayers}) would be exceeded.");

            // Example: with entries of 40 and 50 characters and MaxTotalLength 100, pushing 15
            // characters gives 105 and throws, while pushing 10 characters gives exactly 100 and
            // succeeds.
            if (_entries.Sum(e => e.Content.Length) + content.Length > _options.MaxTotalLength)
                throw new InvalidOperationException($"Cannot add context: maximum total length ({_options.MaxTotalLength}) would be exceeded.");

            // The id is a 32-character hex GUID without hyphens; ContextScope later passes it back
            // to Pop.
            var id = Guid.NewGuid().ToString("N");
            _entries.Add(new ContextEntry(id, key, content, category, DateTime.UtcNow));
            _version++;

            return id;
        }
    }

    public bool Pop(string? keyOrId = null)
    {
        lock (_lock)
        {
            if (_entries.Count == 0)
                return false;

            // With no argument, the most recently added entry is removed, whatever its key.
            if (keyOrId == null)
            {
                _entries.RemoveAt(_entries.Count - 1);
                _version++;
                return true;
            }

            // Searching from the end removes the newest match. One string is compared against both
            // Key and Id, so it matches whichever field equals it.
            var idx = _entries.FindLastIndex(e => e.Key == keyOrId || e.Id == keyOrId);
            if (idx >= 0)
            {
                _entries.RemoveAt(idx);
                _version++;
                return true;
            }

            return false;
        }
    }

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

    public IReadOnlyList<(string Id, string? Key, string Content, ContextCategory Category, DateTime Added)> GetEntries()
    {
        lock (_lock)
        {
            // Copies the entries into a new list while holding the lock, so callers can enumerate
            // the result while other threads change the stack.
            return _entries.Select(e => (e.Id, e.Key, e.Content, e.Category, e.Added)).ToList().AsReadOnly();
        }
    }

    public string BuildFullPrompt()
    {
        lock (_lock)
        {
            RemoveExpiredEntries();

            if (_entries.Count == 0)
                return _basePrompt;

            // Sorted by the category enum's underlying order, then by insertion time. The Markdown
            // and XML writers regroup by category anyway, so this order mainly decides the order
            // within each group, and the whole order for Plain.
            var orderedEntries = _entries.OrderBy(e => e.Category).ThenBy(e => e.Added).ToList();
            var sb = new StringBuilder(_basePrompt);
            sb.AppendLine();
            sb.AppendLine();

            // A Format value not covered by these cases appends nothing, leaving the base prompt
            // followed by two line breaks.
            switch (_options.Format)
            {
                case ContextFormat.Markdown:
                    AppendMarkdownFormat(sb, orderedEntries);
                    break;
                case ContextFormat.Xml:
                    AppendXmlFormat(sb, orderedEntries);
                    break;
                case ContextFormat.Plain:
                    foreach (var entry in orderedEntries)
                        sb.AppendLine(entry.Content);
                    break;
            }

            // The persona directive is added whatever the format, but only when some entry
            // survived expiry, because the empty case returned earlier.
            if (!string.IsNullOrEmpty(_options.PersonaDirective))
            {
                sb.AppendLine();
                sb.AppendLine("<!-- PERSONA REINFORCEMENT (auto-injected) -->");
                sb.AppendLine(_options.PersonaDirective);
            }

            return sb.ToString();
        }
    }

    private void AppendMarkdownFormat(StringBuilder sb, List<ContextEntry> entries)
    {
        sb.AppendLine("## " + _options.SectionHeader);
        sb.AppendLine();

        // Groups are written in the fixed order Behavioral, Situational, Environmental, and a
        // header appears only for a non-empty group.
        var behavioral = entries.Where(e => e.Category == ContextCategory.Behavioral).ToList();
        var situational = entries.Where(e => e.Category == ContextCategory.Situational).ToList();
        var environmental = entries.Where(e => e.Category == ContextCategory.Environmental).ToList();

        if (behavioral.Count > 0)
        {
            sb.AppendLine("### Behavioral");
            foreach (var entry in behavioral)
                sb.AppendLine(entry.Content);
            sb.AppendLine();
        }

        if (situational.Count > 0)
        {
            sb.AppendLine("### Situational");
            foreach (var entry in situational)
                sb.AppendLine(entry.Content);
            sb.AppendLine();
        }

        if (environmental.Count > 0)
        {
            sb.AppendLine("### Environmental (highest priority)");
            foreach (var entry in environmental)
                sb.AppendLine(entry.Content);
            sb.AppendLine();
        }
    }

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
                AppendXmlEntry(sb, entry, "    ");
            sb.AppendLine("  </behavioral>");
        }

        if (situational.Count > 0)
        {
            sb.AppendLine("  <situational>");
            foreach (var entry in situational)
                AppendXmlEntry(sb, entry, "    ");
            sb.AppendLine("  </situational>");
        }

        if (environmental.Count > 0)
        {
            sb.AppendLine("  <environmental priority=\"highest\">");
            foreach (var entry in environmental)
                AppendXmlEntry(sb, entry, "    ");
            sb.AppendLine("  </environmental>");
        }

        sb.AppendLine("</ephemeral-context>");
    }

    private static void AppendXmlEntry(StringBuilder sb, ContextEntry entry, string indent)
    {
        // A keyed entry becomes an element named after its sanitized key. An unkeyed entry uses a
        // generic context element that carries the escaped id as an attribute.
        var safe = CdataSafe(entry.Content);

        if (!string.IsNullOrEmpty(entry.Key))
        {
            var sanitizedKey = SanitizeXmlName(entry.Key!);
            sb.AppendLine($"{indent}<{sanitizedKey}><![CDATA[{safe}]]></{sanitizedKey}>");
        }
        else
        {
            var escapedId = System.Security.SecurityElement.Escape(entry.Id) ?? entry.Id;
            sb.AppendLine($"{indent}<context id=\"{escapedId}\"><![CDATA[{safe}]]></context>");
        }
    }

    /// <summary>
    /// Escapes CDATA closing sequences in content to prevent CDATA injection.
    /// The sequence ]]> is replaced with ]]]]><![CDATA[>  effectively ending and restarting CDATA.
    /// </summary>
    internal static string CdataSafe(string content)
    {
        // Example: "a]]>b" becomes "a]]]]><![CDATA[>b", which an XML parser reads back as a]]>b
        // split across two CDATA sections. Null content yields an empty string.
        return (content ?? string.Empty).Replace("]]>", "]]]]><![CDATA[>");
    }

    private static string SanitizeXmlName(string name)
    {
        // Keeps only letters, digits, hyphens and underscores, then prefixes an underscore when
        // the result is empty or starts with neither a letter nor an underscore. Example: "my
        // key!" gives "mykey", "1st" gives "_1st", and "!!" gives "_".
        var sb = new StringBuilder(name.Length);
        foreach (var c in name)
        {
            if (char.IsLetterOrDigit(c) || c == '-' || c == '_')
                sb.Append(c);
        }

        var result = sb.ToString();
        if (result.Length == 0 || (!char.IsLetter(result[0]) && result[0] != '_'))
            result = "_" + result;

        return result;
    }

    private void RemoveExpiredEntries()
    {
        if (!_options.AutoExpiry.HasValue)
            return;

        // Only entries strictly older than the cutoff are removed, so an entry added exactly at
        // the cutoff is kept. When AutoExpiry is unset, the method returns early and nothing ever
        // expires.
        var cutoff = DateTime.UtcNow - _options.AutoExpiry.Value;
        _entries.RemoveAll(e => e.Added < cutoff);
    }
}
