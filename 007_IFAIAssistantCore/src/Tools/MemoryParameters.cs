using System;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Parameters for the Memory tool.
/// </summary>
public sealed class MemoryParameters
{
    /// <summary>
    /// Action to perform: "remember", "recall", "forget", "list", "track", "status", "update", or "done"
    /// </summary>
    [JsonPropertyName("action")]
    [Description("Action to perform: 'remember' (store a fact), 'recall' (search facts by topic), 'list' (show all), 'forget' (remove facts), 'track' (set the task the user is working on, with 'task'), 'status' (show the current task), 'update' (add progress notes to it), 'done' (complete it)")]
    public string Action { get; set; }

    /// <summary>
    /// Where the fact belongs: "workspace" (project-specific), "user" (about the person),
    /// or "auto" (suggests, stores nothing).
    /// </summary>
    [JsonPropertyName("scope")]
    [Description("Memory scope: 'workspace' (default, project-specific), 'user' (facts about the person, kept outside this project where user memory is available; a save needs consent), or 'auto' (suggests the best scope without storing - re-call with the suggested scope to store it).")]
    public string Scope { get; set; }

    /// <summary>
    /// Category for user memory facts: identity, professional, preferences, organization, technical, general.
    /// </summary>
    [JsonPropertyName("category")]
    [Description("Category for user-scope facts: 'identity', 'professional', 'preferences', 'organization', 'technical', 'general'. Only used with scope='user'.")]
    public string Category { get; set; }

    /// <summary>
    /// The fact to remember (e.g., "User lives in Seattle", "User prefers dark mode")
    /// </summary>
    [JsonPropertyName("fact")]
    [Description("The fact to store, e.g. 'User lives in Seattle' or 'User prefers dark mode'. Use for 'remember' action.")]
    public string Fact { get; set; }

    /// <summary>
    /// Stable identifier for a fact that can be corrected later (e.g. "name", "location").
    /// A later remember with the same key replaces the earlier value instead of leaving both.
    /// </summary>
    [JsonPropertyName("key")]
    [Description("Stable identifier for a fact that can change, e.g. 'name', 'location', 'employer'. Use with scope='user' whenever you are CORRECTING or UPDATING something already known: re-writing the same key replaces the old value instead of leaving both. Omit for one-off facts.")]
    public string Key { get; set; }

    /// <summary>
    /// Text identifying a fact that is now wrong and should be removed before this one is saved,
    /// e.g. the wrong name, so that the corrected fact does not leave the old one behind.
    /// </summary>
    [JsonPropertyName("replaces")]
    [Description("When this fact CORRECTS something already stored or assumed, a word or phrase from the wrong fact, e.g. the wrong name. Facts containing it are removed from workspace and user memory before the new fact is saved. Use for 'remember' action.")]
    public string Replaces { get; set; }

    /// <summary>
    /// Topic to search for (e.g., "location", "preferences", "name")
    /// </summary>
    [JsonPropertyName("topic")]
    [Description("Topic to search for when recalling, e.g. 'location', 'preferences', 'name'. Use for 'recall' or 'forget' actions.")]
    public string Topic { get; set; }

    /// <summary>
    /// Duration: "session", "short" (until restart), "long" (permanent)
    /// </summary>
    [JsonPropertyName("duration")]
    [Description("How long to remember: 'session' (this conversation), 'short' (until restart), 'long' (permanent, default)")]
    public string Duration { get; set; }

    /// <summary>
    /// Task description (for "track" action)
    /// </summary>
    [JsonPropertyName("task")]
    [Description("Task description for 'track' action, e.g. 'Implementing user authentication'")]
    public string Task { get; set; }

    /// <summary>
    /// Notes about progress (for "track" or "update" actions)
    /// </summary>
    [JsonPropertyName("notes")]
    [Description("Notes about current task progress for 'track' or 'update' actions")]
    public string Notes { get; set; }

    /// <summary>
    /// Status (for "update" action): "in-progress", "paused", "blocked"
    /// </summary>
    [JsonPropertyName("status")]
    [Description("Task status for 'update' action: 'in-progress', 'paused', or 'blocked'")]
    public string Status { get; set; }
}
