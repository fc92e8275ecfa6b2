using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Core.Language;
using IF.AI.Assistant.Core.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Remembers, recalls and forgets facts in the workspace memory and, with the user's consent, in the
/// user memory; tracks the task the user is working on.
/// </summary>
public sealed class MemoryTool : ToolBase<MemoryParameters>
{
    private readonly IWorkspaceMemory _memory;
    private readonly IUserMemory _userMemory;
    private readonly IConsentBroker _consentBroker;
    private readonly Func<Task>? _onMemoryChanged;
    private readonly ILogger<MemoryTool> _logger;

    public MemoryTool(IWorkspaceMemory memory, IUserMemory? userMemory, IConsentBroker? consentBroker,
        Func<Task>? onMemoryChanged = null, ILogger<MemoryTool>? logger = null)
    {
        _memory = memory ?? throw new ArgumentNullException(nameof(memory));
        _userMemory = userMemory ?? new NullUserMemory();
        _consentBroker = consentBroker ?? Consent.NullConsentBroker.Instance;
        _onMemoryChanged = onMemoryChanged;
        _logger = logger ?? NullLogger<MemoryTool>.Instance;
    }

    public override string Name => "Memory";

    public override string Description =>
        "Remember facts across conversations and track the current task. Actions: 'remember', 'recall', 'list', " +
        "'forget', 'track', 'status', 'update', 'done', 'set-language' (the user's preferred language, given in 'fact').";

    public override async Task<ToolResult> ExecuteAsync(MemoryParameters p, CancellationToken cancellationToken = default)
    {
        try
        {
            var action = p.Action?.Trim().ToLowerInvariant();
            var result = action switch
            {
                "remember" or "save" or "store" => await RememberAsync(p, cancellationToken).ConfigureAwait(false),
                "recall" or "search" or "find" => Recall(p.Topic),
                "list" or "all" => Recall(""),
                "forget" => await ForgetAsync(p.Topic, cancellationToken).ConfigureAwait(false),
                "track" => Track(p),
                "status" or "where" or "current" => Status(),
                "update" => Update(p),
                "done" => Done(),
                "set-language" => await SetLanguageAsync(p.Fact ?? p.Topic, cancellationToken).ConfigureAwait(false),
                _ => ToolResult.Failure($"Unknown action '{p.Action}'. Actions: remember, recall, list, forget, track, status, update, done, set-language."),
            };
            if (result.IsSuccess && _onMemoryChanged != null && action is "remember" or "save" or "store" or "forget" or "track" or "update" or "done")
                await _onMemoryChanged().ConfigureAwait(false);
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Memory tool failed for action '{Action}'", p.Action);
            return ToolResult.Failure($"Memory error: {ex.Message}");
        }
    }

    private async Task<ToolResult> RememberAsync(MemoryParameters p, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(p.Fact))
            return ToolResult.Failure("'fact' is required for remember.");

        var scope = p.Scope?.Trim().ToLowerInvariant() ?? "workspace";
        if (scope == "auto")
        {
            var suggested = IsAboutUser(p.Fact) ? "user" : "workspace";
            return ToolResult.Success($"Suggested scope: '{suggested}'. Nothing was stored; call remember again with scope='{suggested}'.");
        }

        // A correction first removes the wrong fact from both layers.
        if (!string.IsNullOrWhiteSpace(p.Replaces))
        {
            _memory.Forget(p.Replaces);
            await _userMemory.ForgetAsync(p.Replaces, ct).ConfigureAwait(false);
        }

        if (scope == "user" && _userMemory is not NullUserMemory)
            return await RememberForUserAsync(p, ct).ConfigureAwait(false);

        _memory.Remember(p.Fact, ParseDuration(p.Duration));
        return ToolResult.Success(scope == "user"
            ? $"Remembered in this workspace (user memory is not available): {p.Fact}"
            : $"Remembered: {p.Fact}");
    }

    private async Task<ToolResult> RememberForUserAsync(MemoryParameters p, CancellationToken ct)
    {
        var workspace = _memory.RootPath;
        if (!_userMemory.HasConsent(workspace))
        {
            var decision = await _consentBroker.RequestConsentAsync(new ConsentRequest
            {
                CapabilityId = "memory.user.write",
                Category = ConsentCategory.Memory,
                Purpose = "Save facts about you in your user memory, kept outside this workspace.",
                PayloadPreview = p.Fact,
                GrantScope = workspace,
            }, ct).ConfigureAwait(false);
            if (decision.Outcome == ConsentOutcome.DenyKeepFallback)
            {
                _memory.Remember(p.Fact, ParseDuration(p.Duration));
                return ToolResult.Success($"Kept in this workspace only (not in user memory): {p.Fact}");
            }
            if (decision.Outcome != ConsentOutcome.Allow)
                return ToolResult.Failure("The user did not consent to saving facts in user memory. Nothing was stored.");
            await _userMemory.GrantConsentAsync(workspace, RulesHash(_memory.Rules), ct).ConfigureAwait(false);
        }

        var category = Enum.TryParse<MemoryCategory>(p.Category, true, out var c) ? c : MemoryCategory.General;
        var write = string.IsNullOrWhiteSpace(p.Key)
            ? await _userMemory.RememberAsync(p.Fact, category, workspace, ct).ConfigureAwait(false)
            : await _userMemory.RememberByKeyAsync(p.Key, p.Fact, category, workspace, ct).ConfigureAwait(false);
        return write.Success ? ToolResult.Success(write.Message) : ToolResult.Failure(write.Message);
    }

    private ToolResult Recall(string? topic)
    {
        if (topic is null)
            return ToolResult.Failure("'topic' is required for recall.");

        var lines = _memory.Recall(topic).Select(f => "- " + f)
            .Concat(_userMemory.Recall(topic).Select(f => $"- {(f.Key is null ? "" : f.Key + ": ")}{f.Content} (user, {f.Category})"))
            .ToList();
        return ToolResult.Success(lines.Count == 0
            ? (topic.Length == 0 ? "No facts remembered yet." : $"Nothing remembered about '{topic}'.")
            : string.Join("\n", lines));
    }

    private async Task<ToolResult> ForgetAsync(string? topic, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(topic))
            return ToolResult.Failure("'topic' is required for forget.");

        var removed = _memory.Forget(topic) + await _userMemory.ForgetAsync(topic, ct).ConfigureAwait(false);
        return ToolResult.Success(removed == 0 ? $"Nothing matched '{topic}'." : $"Forgot {removed} fact(s) about '{topic}'.");
    }

    private ToolResult Track(MemoryParameters p)
    {
        if (string.IsNullOrWhiteSpace(p.Task))
            return ToolResult.Failure("'task' is required for track.");
        _memory.SetCurrentTask(p.Task, p.Notes);
        return ToolResult.Success($"Tracking task: {p.Task}");
    }

    private ToolResult Status()
    {
        var task = _memory.GetCurrentTask();
        if (task is null)
            return ToolResult.Success("No task is being tracked.");
        var sb = new StringBuilder($"Current task: {task.Description} ({task.Status ?? "in-progress"}, since {task.StartedAt:g})");
        if (!string.IsNullOrEmpty(task.Notes)) sb.Append("\nNotes: ").Append(task.Notes);
        if (task.RelatedFiles.Count > 0) sb.Append("\nFiles: ").Append(string.Join(", ", task.RelatedFiles));
        return ToolResult.Success(sb.ToString());
    }

    private ToolResult Update(MemoryParameters p)
    {
        if (_memory.GetCurrentTask() is null)
            return ToolResult.Failure("No task is being tracked; use 'track' first.");
        _memory.UpdateCurrentTask(p.Notes, p.Status);
        return ToolResult.Success("Task updated.");
    }

    private ToolResult Done()
    {
        var task = _memory.GetCurrentTask();
        if (task is null)
            return ToolResult.Success("No task is being tracked.");
        _memory.ClearCurrentTask();
        return ToolResult.Success($"Completed task: {task.Description}");
    }

    private async Task<ToolResult> SetLanguageAsync(string? language, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(language) || !LanguagePreference.TryResolve(language, out var name, out _))
            return ToolResult.Failure($"'{language}' is not a recognized language.");
        if (_userMemory is NullUserMemory)
            return ToolResult.Failure("User memory is not available, so the preferred language cannot be saved.");
        await _userMemory.UpdateProfileAsync(profile => profile.PreferredLanguage = name, ct).ConfigureAwait(false);
        return ToolResult.Success($"Preferred language set to {name}.");
    }

    private static MemoryDuration ParseDuration(string? duration) => duration?.Trim().ToLowerInvariant() switch
    {
        "session" => MemoryDuration.Session,
        "short" => MemoryDuration.ShortTerm,
        _ => MemoryDuration.LongTerm,
    };

    private static bool IsAboutUser(string fact)
    {
        var lower = fact.TrimStart().ToLowerInvariant();
        return lower.StartsWith("user") || lower.StartsWith("i ") || lower.StartsWith("my ") || lower.Contains(" the user");
    }

    private static string RulesHash(string? rules) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(rules ?? ""))).ToLowerInvariant();
}
