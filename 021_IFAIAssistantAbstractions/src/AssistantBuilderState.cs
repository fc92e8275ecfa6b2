using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Shared state configured by AssistantBuilder for implementation registration.
/// Implementations access this through extension methods to read configuration.
/// </summary>
public class AssistantBuilderState
{
	/// <summary>Gets or sets the workspace path.</summary>
	public string? WorkspacePath { get; set; }

	/// <summary>Gets or sets the workspace name.</summary>
	public string? WorkspaceName { get; set; }

	/// <summary>Gets or sets the workspace rules.</summary>
	public string? WorkspaceRules { get; set; }

	/// <summary>Gets or sets the number of context files loaded.</summary>
	public int ContextFilesLoaded { get; set; }

	/// <summary>Gets or sets the speech-to-text service.</summary>
	public ISpeechToText? SpeechToText { get; set; }

	/// <summary>Gets or sets the text-to-speech service.</summary>
	public ITextToSpeech? TextToSpeech { get; set; }

	/// <summary>Gets or sets a value indicating whether the thinking channel is enabled.</summary>
	public bool ThinkingChannelEnabled { get; set; }

	/// <summary>Gets or sets the model ladder for contextual substrate setup.</summary>
	public IModelLadder? ModelLadder { get; set; }
}
