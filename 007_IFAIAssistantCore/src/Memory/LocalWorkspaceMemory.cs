/*
 * Keeps an assistant's memory of one workspace folder. That memory holds rules and discoveries
 * read from markdown under .context/current, a shallow scan of the folder tree, remembered facts,
 * registered tools and a current task. RefreshContext or RefreshContextAsync loads rules.md and
 * discoveries.md, and the remember, forget, task and tool methods then change that state in place.
 * SaveSessionAsync or SaveDiscoveriesAsync writes the discoveries back through
 * GenerateDiscoveriesMarkdown, using the same "## " section layout that ParseDiscoveriesMarkdown
 * reads. Facts live in two lists: session facts kept only in memory and discovery facts that are
 * written to disk. No member takes a lock; all state is held in plain lists and a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Core.Polyfills;

namespace IF.AI.Assistant.Core.Memory;

/// <summary>
/// File-based workspace memory that stores discoveries in the .context folder.
/// </summary>
public class LocalWorkspaceMemory : IWorkspaceMemory
{
    /// <summary>
    /// Workspace root as given; every relative path returned or stored by this class is relative to
    /// it.
    /// </summary>
    private readonly string _rootPath;
    private readonly string _contextPath;
    /// <summary>
    /// Text of rules.md, or null when the last refresh found no such file.
    /// </summary>
    private string? _rules;
    /// <summary>
    /// Stays null until BuildMentalModelAsync runs; GetStructure substitutes an empty model
    /// meanwhile.
    /// </summary>
    private FolderModel? _folderModel;
    /// <summary>
    /// Replaced wholesale whenever discoveries.md is parsed, so references taken earlier through
    /// Discoveries then point at the old object.
    /// </summary>
    private WorkspaceDiscoveries _discoveries = new();
    private readonly List<ToolCapability> _tools = [];
    /// <summary>
    /// Facts remembered with MemoryDuration.Session; GenerateDiscoveriesMarkdown never reads this
    /// list, so they are lost when the instance goes away.
    /// </summary>
    private readonly List<DiscoveredFact> _sessionFacts = [];
    /// <summary>
    /// Access history keyed by the exact relative path string, one list per path, created on first
    /// access.
    /// </summary>
    private readonly Dictionary<string, List<FileAccessRecord>> _fileAccess = [];

    public LocalWorkspaceMemory(string rootPath)
    {
        _rootPath = rootPath ?? throw new ArgumentNullException(nameof(rootPath));
        // Both rules.md and discoveries.md are read from and written to this folder, e.g. root
        // "/ws" gives "/ws/.context/current".
        _contextPath = Path.Combine(_rootPath, ".context", "current");
    }

    public string RootPath => _rootPath;
    public string? Rules => _rules;
    public WorkspaceDiscoveries Discoveries => _discoveries;
    public IReadOnlyList<ToolCapability> AvailableTools => _tools;

    public async Task RefreshContextAsync(CancellationToken ct = default)
    {
        // Load rules if available
        var rulesPath = Path.Combine(_contextPath, "rules.md");
        if (File.Exists(rulesPath))
        {
            // Rules are reloaded on every refresh, so edits to rules.md take effect without
            // recreating the instance.
            _rules = await Polyfill.ReadAllTextAsync(rulesPath, ct);
        }
        else
        {
            _rules = null;
        }

        // Load any persisted discoveries
        var discoveriesPath = Path.Combine(_contextPath, "discoveries.md");
        if (File.Exists(discoveriesPath))
        {
            // When discoveries.md is absent, the in-memory discoveries are left untouched rather
            // than cleared.
            await LoadDiscoveriesFromMarkdownAsync(discoveriesPath, ct);
        }
    }

    /// <inheritdoc/>
    public void RefreshContext()
    {
        // Load rules if available
        var rulesPath = Path.Combine(_contextPath, "rules.md");
        // Same steps as RefreshContextAsync, using blocking file reads.
        if (File.Exists(rulesPath))
        {
            _rules = File.ReadAllText(rulesPath);
        }
        else
        {
            _rules = null;
        }

        // Load any persisted discoveries
        var discoveriesPath = Path.Combine(_contextPath, "discoveries.md");
        if (File.Exists(discoveriesPath))
        {
            // Parsing replaces all in-memory discoveries, including facts remembered since the
            // last save.
            LoadDiscoveriesFromMarkdown(discoveriesPath);
        }
    }

    /// <summary>
    /// Builds a one-level summary of the root plus recursive totals; the work is synchronous
    /// despite the async signature.
    /// </summary>
    public async Task BuildMentalModelAsync(CancellationToken ct = default)
    {
        var model = new FolderModel { RootPath = _rootPath };

        // A missing root still yields a model holding only the root path, so GetStructure never
        // falls back to an unscanned placeholder afterwards.
        if (!Directory.Exists(_rootPath))
        {
            _folderModel = model;
            return;
        }

        // Scan top-level structure
        foreach (var dir in Directory.GetDirectories(_rootPath))
        {
            // Dot folders, node_modules, bin and obj are skipped here and at every depth of the
            // recursive counts below.
            var dirName = Path.GetFileName(dir);
            
            // Skip hidden and common ignore patterns
            if (dirName.StartsWith(".") || 
                dirName == "node_modules" || 
                dirName == "bin" || 
                dirName == "obj")
                continue;

            // FileCount and SubfolderCount are direct children only, including hidden or ignored
            // entries inside the folder.
            var node = new FolderNode
            {
                Name = dirName,
                Path = dirName,
                Purpose = InferFolderPurpose(dirName),
                FileCount = Directory.GetFiles(dir).Length,
                SubfolderCount = Directory.GetDirectories(dir).Length
            };

            model.TopLevelFolders.Add(node);
        }

        // List top-level files
        foreach (var file in Directory.GetFiles(_rootPath))
        {
            var fileName = Path.GetFileName(file);
            if (!fileName.StartsWith("."))
            {
                model.TopLevelFiles.Add(fileName);
            }
        }

        // Count totals
        model.TotalFolders = CountDirectoriesRecursive(_rootPath, ct);
        // Both totals walk the tree separately with the same exclusion list; an unreadable subtree
        // contributes 0 instead of failing the scan.
        model.TotalFiles = CountFilesRecursive(_rootPath, ct);

        _folderModel = model;
        // Only a completed scan stamps LastAnalyzed; the early return for a missing root leaves it
        // unchanged.
        _discoveries.LastAnalyzed = DateTimeOffset.UtcNow;
        
        // Keeps the method awaitable although nothing above is asynchronous.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Before any scan this returns a fresh empty model each call, so changes to it are not kept.
    /// </summary>
    public FolderModel GetStructure() => _folderModel ?? new FolderModel { RootPath = _rootPath };

    /// <summary>
    /// Returns up to maxResults root-relative paths whose file name or path contains any word of
    /// the concept, in enumeration order.
    /// </summary>
    public async Task<IReadOnlyList<string>> FindRelatedFilesAsync(
        string concept, 
        int maxResults = 10,
        CancellationToken ct = default)
    {
        var results = new List<string>();
        // Splitting only on spaces means an empty or all-space concept gives no keywords, and Any
        // then matches nothing, so the result is empty.
        var keywords = concept.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // The whole-tree enumeration runs on the thread pool; cancellation is checked per file and
        // surfaces as an exception from the await.
        await Task.Run(() =>
        {
            foreach (var file in Directory.EnumerateFiles(_rootPath, "*.*", SearchOption.AllDirectories))
            {
                ct.ThrowIfCancellationRequested();

                // Filtering on the relative path excludes files under any dot-prefixed top-level
                // entry and anything with bin, obj or node_modules in its path.
                var relativePath = PathPolyfills.GetRelativePath(_rootPath, file);
                if (relativePath.StartsWith(".") || 
                    relativePath.Contains($"bin{Path.DirectorySeparatorChar}") ||
                    relativePath.Contains($"obj{Path.DirectorySeparatorChar}") ||
                    relativePath.Contains("node_modules"))
                    continue;

                // For example, concept "Workspace Memory" gives keywords "workspace" and "memory",
                // and "src/Memory/LocalWorkspaceMemory.cs" matches on either one.
                var fileName = Path.GetFileName(file).ToLowerInvariant();
                
                // Simple keyword matching
                if (keywords.Any(k => fileName.Contains(k) || relativePath.ToLowerInvariant().Contains(k)))
                {
                    results.Add(relativePath);
                    // The count is checked after adding, so a maxResults of 0 or less still
                    // returns the first match.
                    if (results.Count >= maxResults)
                        break;
                }
            }
        }, ct);

        return results;
    }

    public IReadOnlyList<string> GetKeyFiles() => _discoveries.KeyFiles;

    /// <summary>
    /// Stores a fact, overwriting a related fact of the same duration list instead of adding a near
    /// duplicate.
    /// </summary>
    public void Remember(string fact, MemoryDuration duration = MemoryDuration.Session)
    {
        var newFact = new DiscoveredFact 
        { 
            Content = fact, 
            LearnedAt = DateTimeOffset.UtcNow,
            Duration = duration 
        };

        // Session facts and longer-lived facts are searched and replaced only within their own
        // list, so the same fact can exist once in each.
        var facts = duration == MemoryDuration.Session ? _sessionFacts : _discoveries.Facts;
        // Relatedness is decided by FindRelatedFactIndex; only the first related fact found is
        // replaced.
        var idx = FindRelatedFactIndex(facts, fact);

        // Replacing keeps the old fact's position in the list and gives it a new LearnedAt.
        if (idx >= 0)
            facts[idx] = newFact;
        else
            facts.Add(newFact);
    }
    
    /// <summary>
    /// Find a related fact in the list - subject match when a known prefix is present, otherwise loose match.
    /// </summary>
    private static int FindRelatedFactIndex(IList<DiscoveredFact> facts, string newFact)
    {
        // Matching is case-insensitive because both sides are lowered before comparison.
        var newFactLower = newFact.ToLowerInvariant();
        
        // Extract the subject - e.g., "user prefers dark mode" -> "dark mode"
        // or "user's favorite color is blue" -> "color is"
        // We want to match facts about the SAME attribute, not just same subject prefix
        
        // Common subject prefixes
        string[] subjectPrefixes = { "user's favorite ", "user favorite ", "favorite ", "user likes ", "user hates ", 
                                     "user prefers ", "user does not ", "user's ", "user " };
        
        // Holds the one or two words after a recognised prefix, used below as the attribute to
        // look for in existing facts.
        string? matchedPrefix = null;
        // Order matters: longer prefixes come first, so "user's favorite color is blue" matches
        // "user's favorite " and yields "color is" rather than "favorite color" through "user's ".
        foreach (var prefix in subjectPrefixes)
        {
            if (newFactLower.StartsWith(prefix))
            {
                // If a prefix leaves no words after it, the loop goes on to the later prefixes,
                // and with none left the overlap test is used.
                var afterPrefix = newFactLower.Substring(prefix.Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Use up to 2 words after prefix for specificity
                if (afterPrefix.Length > 0)
                {
                    // One word after the prefix is used alone, e.g. "user prefers tabs" gives
                    // "tabs"; two or more give the first two joined by a space.
                    matchedPrefix = afterPrefix.Length > 1 
                        ? $"{afterPrefix[0]} {afterPrefix[1]}"
                        : afterPrefix[0];
                    break;
                }
            }
        }
        
        // If no subject pattern matched, fall back to keyword overlap
        if (matchedPrefix == null)
        {
            // Word overlap approach
            var newWords = new HashSet<string>(
                newFactLower.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(w => w.Length > 3));
                    
            // Compares only words longer than three characters, so short words such as "the" or
            // "is" never count toward overlap.
            for (int i = 0; i < facts.Count; i++)
            {
                var existingWords = new HashSet<string>(
                    facts[i].Content.ToLowerInvariant()
                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(w => w.Length > 3));
                        
                // Example: "project uses dotnet eight" against "project targets dotnet" shares
                // "project" and "dotnet", so overlap is 2 of min size 3, about 0.67, which passes
                // the 0.6 threshold.
                var overlap = newWords.Intersect(existingWords).Count();
                var minSize = Math.Min(newWords.Count, existingWords.Count);
                
                // Dividing by the smaller set lets a short fact match a longer one that contains
                // most of its words; a fact with no long words never matches.
                if (minSize > 0 && (double)overlap / minSize >= 0.6)
                {
                    return i;
                }
            }
            return -1;
        }
        
        // Subject-based match - same attribute
        for (int i = 0; i < facts.Count; i++)
        {
            // Substring test, so "color is" also matches an existing fact such as "favorite color
            // is red" written without the user prefix.
            var existingLower = facts[i].Content.ToLowerInvariant();
            // Check if the existing fact mentions the same subject
            if (existingLower.Contains(matchedPrefix))
            {
                return i;
            }
        }
        
        return -1;
    }

    /// <summary>
    /// Case-insensitive substring search; session facts come first, then stored facts, with no
    /// de-duplication between the two.
    /// </summary>
    public IReadOnlyList<string> Recall(string topic)
    {
        var results = new List<string>();
        var topicLower = topic.ToLowerInvariant();

        // Search session facts
        results.AddRange(_sessionFacts
            .Where(f => f.Content.ToLowerInvariant().Contains(topicLower))
            .Select(f => f.Content));

        // Search stored discoveries
        results.AddRange(_discoveries.Facts
            .Where(f => f.Content.ToLowerInvariant().Contains(topicLower))
            .Select(f => f.Content));

        return results;
    }

    /// <inheritdoc/>
    public int Forget(string topic)
    {
        // A null or blank topic removes nothing, which keeps an empty string from matching every
        // fact.
        if (string.IsNullOrWhiteSpace(topic))
            return 0;

        var topicLower = topic.ToLowerInvariant();
        int removed = 0;

        // The literal topic "all", in any case, clears both lists; any other topic removes facts
        // containing it as a substring.
        if (topicLower == "all")
        {
            // Clear everything
            removed = _sessionFacts.Count + _discoveries.Facts.Count;
            _sessionFacts.Clear();
            _discoveries.Facts.Clear();
        }
        else
        {
            // Remove matching session facts
            var sessionToRemove = _sessionFacts
                .Where(f => f.Content.ToLowerInvariant().Contains(topicLower))
                .ToList();
            // Matches are collected into a list first so the source list is not modified while
            // being enumerated.
            foreach (var fact in sessionToRemove)
            {
                _sessionFacts.Remove(fact);
                removed++;
            }

            // Remove matching stored discoveries
            var discoveriesToRemove = _discoveries.Facts
                .Where(f => f.Content.ToLowerInvariant().Contains(topicLower))
                .ToList();
            foreach (var fact in discoveriesToRemove)
            {
                _discoveries.Facts.Remove(fact);
                removed++;
            }
        }

        return removed;
    }

    /// <summary>
    /// Appends a timestamped record for the path.
    /// </summary>
    public void RecordFileAccess(string relativePath, FileAccessType type)
    {
        // The list is created lazily and stored before the append, so later calls for the same
        // path reuse it.
        if (!_fileAccess.TryGetValue(relativePath, out var records))
        {
            records = [];
            _fileAccess[relativePath] = records;
        }

        records.Add(new FileAccessRecord
        {
            Type = type,
            AccessedAt = DateTimeOffset.UtcNow
        });
    }

    /// <summary>
    /// Moves any non-session-duration facts from the session list into the discoveries, then writes
    /// discoveries.md only if there is something to write.
    /// </summary>
    public async Task SaveSessionAsync(CancellationToken ct = default)
    {
        // Persist session facts marked for longer duration
        foreach (var fact in _sessionFacts.Where(f => f.Duration != MemoryDuration.Session).ToList())
        {
            // The moved facts are not removed from the session list, so a second call adds them to
            // the discoveries again.
            _discoveries.Facts.Add(fact);
        }

        // Save to markdown
        if (_discoveries.Facts.Count > 0 || _discoveries.KeyFiles.Count > 0)
        {
            // With no facts and no key files the file is not written, even if a current task or
            // summary is set.
            await SaveDiscoveriesAsync(ct);
        }
    }

    /// <summary>
    /// Registration is keyed by exact, case-sensitive name; a later tool with an existing name is
    /// ignored and the first one kept.
    /// </summary>
    public void RegisterTool(ToolCapability tool)
    {
        if (!_tools.Any(t => t.Name == tool.Name))
        {
            _tools.Add(tool);
        }
    }

    /// <summary>
    /// Adds a capability string to a registered tool's Provides list.
    /// </summary>
    public void RememberToolCapability(string toolName, string capability)
    {
        var tool = _tools.FirstOrDefault(t => t.Name == toolName);
        // An unknown tool name is ignored, and a capability already listed is not added twice.
        if (tool != null && !tool.Provides.Contains(capability))
        {
            tool.Provides.Add(capability);
        }
    }

    /// <summary>
    /// Replaces any existing task, finished or not, with a new in-progress one with no related
    /// files.
    /// </summary>
    public void SetCurrentTask(string description, string? notes = null)
    {
        var now = DateTimeOffset.UtcNow;
        // StartedAt and LastUpdatedAt share one timestamp so a new task shows no elapsed update
        // time.
        _discoveries.CurrentTask = new TaskState
        {
            Description = description,
            StartedAt = now,
            LastUpdatedAt = now,
            Status = "in-progress",
            Notes = notes
        };
    }

    /// <summary>
    /// Null arguments leave the matching field unchanged; LastUpdatedAt is refreshed on every call
    /// when a task exists.
    /// </summary>
    public void UpdateCurrentTask(string? notes = null, string? status = null)
    {
        // With no current task the call does nothing.
        if (_discoveries.CurrentTask != null)
        {
            _discoveries.CurrentTask.LastUpdatedAt = DateTimeOffset.UtcNow;
            if (notes != null)
                _discoveries.CurrentTask.Notes = notes;
            if (status != null)
                _discoveries.CurrentTask.Status = status;
        }
    }

    public TaskState? GetCurrentTask() => _discoveries.CurrentTask;

    /// <summary>
    /// Related files are kept unique by exact string; the timestamp only moves when a file is
    /// actually added.
    /// </summary>
    public void AddTaskRelatedFile(string relativePath)
    {
        if (_discoveries.CurrentTask != null && !_discoveries.CurrentTask.RelatedFiles.Contains(relativePath))
        {
            _discoveries.CurrentTask.RelatedFiles.Add(relativePath);
            _discoveries.CurrentTask.LastUpdatedAt = DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// The task is kept and marked completed rather than removed, so GetCurrentTask still returns
    /// it and it is still written to discoveries.md.
    /// </summary>
    public void ClearCurrentTask()
    {
        if (_discoveries.CurrentTask != null)
        {
            _discoveries.CurrentTask.Status = "completed";
            _discoveries.CurrentTask.LastUpdatedAt = DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// Returns tools whose capabilities or description contain the topic, case-insensitively, in
    /// registration order.
    /// </summary>
    public IReadOnlyList<ToolCapability> GetToolsFor(string topic)
    {
        var topicLower = topic.ToLowerInvariant();
        // A null description compares as not equal to true, so such tools can match only through
        // Provides.
        return _tools
            .Where(t => t.Provides.Any(p => p.ToLowerInvariant().Contains(topicLower)) ||
                       t.Description?.ToLowerInvariant().Contains(topicLower) == true)
            .ToList();
    }

    // ── Persistence ─────────────────────────────────────────────

    public async Task SaveDiscoveriesAsync(CancellationToken ct = default)
    {
        // Creates .context/current, including any missing parents, before the first write.
        if (!Directory.Exists(_contextPath))
        {
            Directory.CreateDirectory(_contextPath);
        }

        var discoveriesPath = Path.Combine(_contextPath, "discoveries.md");
        // The whole file is rebuilt from current state and overwrites the previous content.
        var markdown = GenerateDiscoveriesMarkdown();
        await Polyfill.WriteAllTextAsync(discoveriesPath, markdown, ct);
    }

    /// <summary>
    /// Async read path used by RefreshContextAsync; parsing is shared with the blocking version.
    /// </summary>
    private async Task LoadDiscoveriesFromMarkdownAsync(string path, CancellationToken ct)
    {
        var content = await Polyfill.ReadAllTextAsync(path, ct);
        ParseDiscoveriesMarkdown(content);
    }

    /// <summary>
    /// Blocking read path used by RefreshContext.
    /// </summary>
    private void LoadDiscoveriesFromMarkdown(string path)
    {
        var content = File.ReadAllText(path);
        ParseDiscoveriesMarkdown(content);
    }

    /// <summary>
    /// Reads the layout written by GenerateDiscoveriesMarkdown: "## " headings pick the section, "-
    /// " bullets become items, and summary text and task fields are read from plain lines.
    /// </summary>
    private void ParseDiscoveriesMarkdown(string content)
    {
        // Splitting on '\n' leaves any '\r' at line ends, which the Trim below removes.
        var lines = content.Split('\n');
        // Starts from a fresh object, so anything not present in the file, such as LastAnalyzed,
        // ends up unset after a load.
        _discoveries = new WorkspaceDiscoveries();
        
        // Simple parser - looks for sections and bullet points
        string? currentSection = null;
        TaskState? currentTask = null;
        
        foreach (var line in lines)
        {
            var trimmed = line.Trim();
            
            // Heading text is lowered, so "## Key Files" and "## key files" select the same
            // section; unknown headings just stop the previous section.
            if (trimmed.StartsWith("## "))
            {
                // The range skips the "## " marker, e.g. "## Current Task" gives "current task".
                currentSection = trimmed[3..].ToLowerInvariant();
                
                // Start a new task state if we hit the Current Task section
                if (currentSection == "current task")
                {
                    // A placeholder task filled in by the field lines that follow; it is only kept
                    // if a description is read.
                    currentTask = new TaskState
                    {
                        Description = "",
                        StartedAt = DateTimeOffset.UtcNow,
                        LastUpdatedAt = DateTimeOffset.UtcNow
                    };
                }
            }
            else if (trimmed.StartsWith("- ") && currentSection != null)
            {
                // Bullets are tested before the summary and task branches, so in the task section
                // every bullet, such as those under "Related files:", becomes a related file.
                var item = trimmed[2..];
                // Bullets under unknown sections, or before any heading, are dropped.
                switch (currentSection)
                {
                    case "key files":
                        _discoveries.KeyFiles.Add(item);
                        break;
                    case "patterns":
                        _discoveries.Patterns.Add(item);
                        break;
                    case "facts":
                        _discoveries.Facts.Add(new DiscoveredFact 
                        { 
                            Content = item, 
                            LearnedAt = DateTimeOffset.UtcNow,
                            Duration = MemoryDuration.Permanent
                        });
                        break;
                    case "current task":
                        // Bullet items in the task section are related files
                        if (currentTask != null)
                        {
                            currentTask.RelatedFiles.Add(item);
                        }
                        break;
                }
            }
            else if (currentSection == "summary" && !string.IsNullOrWhiteSpace(trimmed) && !trimmed.StartsWith("#") && !trimmed.StartsWith("**"))
            {
                // Summary lines are joined with single spaces; the trailing space is trimmed after
                // the loop.
                _discoveries.Summary += trimmed + " ";
            }
            else if (currentSection == "current task" && currentTask != null)
            {
                // Parse task fields like **Description:** ..., **Status:** ..., etc.
                if (trimmed.StartsWith("**"))
                {
                    // Field lines look like "**Description:** Fix parser"; the first colon splits
                    // key from value.
                    var colonIdx = trimmed.IndexOf(':');
                    // Needs at least one character between the leading asterisks and the colon.
                    if (colonIdx > 2)
                    {
                        // For "**Description:** Fix parser" the colon is at index 13, so
                        // Substring(2, 11) gives "description"; TrimEnd also handles a "**Key**:"
                        // form.
                        var key = trimmed.Substring(2, colonIdx - 2).ToLowerInvariant().TrimEnd('*');
                        // The value after the colon is "** Fix parser", which loses its asterisks
                        // and spaces to give "Fix parser".
                        var value = trimmed[(colonIdx + 1)..].TrimStart('*').Trim();
                        
                        switch (key)
                        {
                            case "description":
                                currentTask.Description = value;
                                break;
                            case "status":
                                currentTask.Status = value;
                                break;
                            case "notes":
                                currentTask.Notes = value;
                                break;
                            case "started":
                                // A new TaskState is built carrying over the fields read so far
                                // and sharing the same RelatedFiles list; an unparsable date keeps
                                // the placeholder time.
                                if (DateTimeOffset.TryParse(value, out var started))
                                    currentTask = new TaskState 
                                    { 
                                        Description = currentTask.Description,
                                        StartedAt = started,
                                        LastUpdatedAt = currentTask.LastUpdatedAt,
                                        Status = currentTask.Status,
                                        Notes = currentTask.Notes,
                                        RelatedFiles = currentTask.RelatedFiles
                                    };
                                break;
                            case "updated":
                                if (DateTimeOffset.TryParse(value, out var updated))
                                    currentTask.LastUpdatedAt = updated;
                                break;
                        }
                    }
                }
            }
        }
        
        // Trimming removes the joining space left after the last summary line.
        _discoveries.Summary = _discoveries.Summary?.Trim();
        
        // Only set CurrentTask if it has a description
        if (currentTask != null && !string.IsNullOrEmpty(currentTask.Description))
        {
            // A task section with an empty or missing description is discarded entirely, related
            // files included.
            _discoveries.CurrentTask = currentTask;
        }
    }

    /// <summary>
    /// Writes headings and "- " bullets in the form ParseDiscoveriesMarkdown reads back; empty
    /// sections are left out.
    /// </summary>
    private string GenerateDiscoveriesMarkdown()
    {
        var sb = new StringBuilder();
        sb.AppendLine("# Workspace Discoveries");
        sb.AppendLine();
        // This line sits before any "## " heading, so the parser does not read it back.
        sb.AppendLine($"Last analyzed: {_discoveries.LastAnalyzed?.ToString("yyyy-MM-dd HH:mm:ss") ?? "Never"}");
        sb.AppendLine();

        if (!string.IsNullOrEmpty(_discoveries.Summary))
        {
            sb.AppendLine("## Summary");
            sb.AppendLine();
            sb.AppendLine(_discoveries.Summary);
            sb.AppendLine();
        }

        if (_discoveries.KeyFiles.Count > 0)
        {
            sb.AppendLine("## Key Files");
            sb.AppendLine();
            foreach (var file in _discoveries.KeyFiles)
            {
                sb.AppendLine($"- {file}");
            }
            sb.AppendLine();
        }

        if (_discoveries.Patterns.Count > 0)
        {
            sb.AppendLine("## Patterns");
            sb.AppendLine();
            foreach (var pattern in _discoveries.Patterns)
            {
                sb.AppendLine($"- {pattern}");
            }
            sb.AppendLine();
        }

        if (_discoveries.Facts.Count > 0)
        {
            sb.AppendLine("## Facts");
            sb.AppendLine();
            // Session-duration facts are skipped here, so the Facts heading can appear with fewer
            // bullets than the list holds.
            foreach (var fact in _discoveries.Facts.Where(f => f.Duration != MemoryDuration.Session))
            {
                sb.AppendLine($"- {fact.Content}");
            }
            sb.AppendLine();
        }
        
        if (_discoveries.CurrentTask != null)
        {
            sb.AppendLine("## Current Task");
            sb.AppendLine();
            // Each field is a "**Name:** value" line, matching the keys the parser switches on.
            sb.AppendLine($"**Description:** {_discoveries.CurrentTask.Description}");
            sb.AppendLine($"**Status:** {_discoveries.CurrentTask.Status}");
            sb.AppendLine($"**Started:** {_discoveries.CurrentTask.StartedAt:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"**Updated:** {_discoveries.CurrentTask.LastUpdatedAt:yyyy-MM-dd HH:mm:ss}");
            if (!string.IsNullOrEmpty(_discoveries.CurrentTask.Notes))
            {
                sb.AppendLine($"**Notes:** {_discoveries.CurrentTask.Notes}");
            }
            if (_discoveries.CurrentTask.RelatedFiles.Count > 0)
            {
                // This line carries no value, so the parser ignores it, and the bullets after it
                // are read back as related files.
                sb.AppendLine("**Related files:**");
                foreach (var file in _discoveries.CurrentTask.RelatedFiles)
                {
                    sb.AppendLine($"- {file}");
                }
            }
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Maps common folder names, case-insensitively, to a label; unknown names give null.
    /// </summary>
    private static string? InferFolderPurpose(string name)
    {
        return name.ToLowerInvariant() switch
        {
            "src" or "source" => "Source code",
            "lib" => "Libraries",
            "test" or "tests" => "Tests",
            "docs" or "documentation" => "Documentation",
            "samples" or "examples" => "Examples/Samples",
            "scripts" => "Scripts",
            "config" or "configuration" => "Configuration",
            ".context" => "Assistant context",
            "assets" => "Assets",
            "public" => "Public assets",
            "output" or "dist" or "build" => "Build output",
            _ => null
        };
    }

    /// <summary>
    /// Counts non-excluded subfolders at every depth beneath the given path.
    /// </summary>
    private static int CountDirectoriesRecursive(string path, CancellationToken ct)
    {
        // Any exception, such as an unreadable directory, makes that subtree count as 0.
        try
        {
            int count = 0;
            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                ct.ThrowIfCancellationRequested();
                
                var name = Path.GetFileName(dir);
                // An excluded folder is neither counted nor descended into.
                if (name.StartsWith(".") || name == "node_modules" || name == "bin" || name == "obj")
                    continue;
                
                count++;
                count += CountDirectoriesRecursive(dir, ct);
            }
            return count;
        }
        catch { return 0; }
    }

    /// <summary>
    /// Counts files at every depth, skipping the same folders as CountDirectoriesRecursive; hidden
    /// files are still counted.
    /// </summary>
    private static int CountFilesRecursive(string path, CancellationToken ct)
    {
        try
        {
            int count = 0;
            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                ct.ThrowIfCancellationRequested();
                
                var name = Path.GetFileName(dir);
                if (name.StartsWith(".") || name == "node_modules" || name == "bin" || name == "obj")
                    continue;
                
                count += CountFilesRecursive(dir, ct);
            }
            // Files directly in this folder are added after its subfolders; an exception anywhere
            // inside the try discards the whole partial count for this path.
            count += Directory.EnumerateFiles(path).Count();
            return count;
        }
        catch { return 0; }
    }

    /// <summary>
    /// One access entry stored per call to RecordFileAccess.
    /// </summary>
    private class FileAccessRecord
    {
        public FileAccessType Type { get; init; }
        public DateTimeOffset AccessedAt { get; init; }
    }
}
