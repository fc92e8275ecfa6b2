using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Core;

/// <summary>
/// An assistant with integrated speech capabilities.
/// Provides high-level voice processing that host applications can use.
/// </summary>
/// <remarks>
/// <para>
/// This facade handles the complete voice interaction flow:
/// <list type="bullet">
/// <item><description>Listening for speech input</description></item>
/// <item><description>Processing via the wrapped assistant</description></item>
/// <item><description>Speaking responses with optional interruption support</description></item>
/// </list>
/// </para>
/// <para>
/// Host applications can react to events or use the synchronous methods for
/// simpler integration. The facade abstracts away continuous listening loops,
/// keyboard monitoring (for host-specific input), and timing nuances.
/// </para>
/// </remarks>
public sealed class SpeechEnabledAssistant : IDisposable
{
	private readonly IAssistant _assistant;
	private ISpeechToText? _speechToText;
	private ITextToSpeech? _textToSpeech;
	private bool _continuousListening;
	/// <summary>
	/// Counts failed recognitions in a row; it resets on success, on enabling continuous listening,
	/// and when it reaches the limit.
	/// </summary>
	private int _consecutiveNoMatch;
	private bool _disposed;

	/// <summary>
	/// Creates a new SpeechEnabledAssistant wrapping the given assistant.
	/// </summary>
	/// <param name="assistant">The core assistant instance.</param>
	public SpeechEnabledAssistant(IAssistant assistant)
	{
		// The wrapped assistant is not disposed by Dispose; only the speech services are.
		this._assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
	}

	#region Events

	/// <summary>Fired when microphone is activated and ready to listen.</summary>
	public event Action? OnListening;

	/// <summary>Fired when speech was successfully recognized. Text is the recognized input.</summary>
	public event Action<string>? OnHeard;

	/// <summary>Fired when speech was detected but not understood. Reason describes why.</summary>
	public event Action<string>? OnRecognitionFailed;

	/// <summary>Fired when continuous listening auto-pauses after too many consecutive failures.</summary>
	public event Action? OnContinuousListeningPaused;

	/// <summary>Fired when processing a prompt begins.</summary>
	public event Action? OnProcessing;

	/// <summary>Fired when processing completes. Contains the full response text.</summary>
	public event Action<string>? OnProcessed;

	/// <summary>Fired when the user interrupts voice output (barge-in).</summary>
	public event Action? OnSpeechInterrupted;

	/// <summary>Fired when an error occurs during processing.</summary>
	public event Action<string>? OnError;

	#endregion

	#region Properties

	/// <summary>
	/// Gets whether voice is enabled (speech-to-text and text-to-speech are configured).
	/// </summary>
	public bool IsVoiceEnabled => this._speechToText != null && this._textToSpeech != null;

	/// <summary>
	/// Gets whether continuous listening mode is active.
	/// When enabled, the assistant automatically listens after speaking.
	/// </summary>
	public bool IsContinuousListening
	{
		get => this._continuousListening;
	}

	/// <summary>
	/// The underlying assistant instance.
	/// Use this for non-speech operations or to access the command registry.
	/// </summary>
	public IAssistant Assistant => this._assistant;

	/// <summary>
	/// Gets the conversation history.
	/// </summary>
	public IReadOnlyList<ChatMessage> History => this._assistant.History;

	/// <summary>
	/// The speech-to-text service, or null if voice is not enabled.
	/// </summary>
	public ISpeechToText? SpeechToText => this._speechToText;

	/// <summary>
	/// The text-to-speech service, or null if voice is not enabled.
	/// </summary>
	public ITextToSpeech? TextToSpeech => this._textToSpeech;

	/// <summary>
	/// Maximum consecutive recognition failures before auto-pausing continuous listening.
	/// Default is 3.
	/// </summary>
	public int MaxConsecutiveNoMatch { get; set; } = 3;

	/// <summary>
	/// Delay in milliseconds after speaking before listening starts.
	/// Allows audio buffer to clear. Default is 300ms.
	/// </summary>
	public int ListenDelayMs { get; set; } = 300;

	#endregion

	#region Configuration

	/// <summary>
	/// Enables voice capabilities with the provided services.
	/// </summary>
	/// <param name="speechToText">The speech-to-text service.</param>
	/// <param name="textToSpeech">The text-to-speech service.</param>
	/// <returns>This instance for method chaining.</returns>
	public SpeechEnabledAssistant WithSpeech(ISpeechToText speechToText, ITextToSpeech textToSpeech)
	{
		// Both services are required together; a null for either throws before anything is
		// replaced.
		this._speechToText = speechToText ?? throw new ArgumentNullException(nameof(speechToText));
		this._textToSpeech = textToSpeech ?? throw new ArgumentNullException(nameof(textToSpeech));
		return this;
	}

	/// <summary>
	/// Enables continuous listening mode.
	/// When enabled, the assistant automatically listens after speaking.
	/// </summary>
	public void EnableContinuousListening()
	{
		this._continuousListening = true;
		this._consecutiveNoMatch = 0;
	}

	/// <summary>
	/// Disables continuous listening mode.
	/// </summary>
	public void DisableContinuousListening()
	{
		this._continuousListening = false;
	}

	#endregion

	#region Single Turn Operations

	/// <summary>
	/// Listens for one utterance from the user.
	/// </summary>
	/// <param name="cancellationToken">Token to cancel the operation.</param>
	/// <returns>The recognized text, or null if recognition failed.</returns>
	/// <exception cref="InvalidOperationException">Thrown if voice is not enabled.</exception>
	public async Task<string?> ListenAsync(CancellationToken cancellationToken = default)
	{
		if (_speechToText == null)
			throw new InvalidOperationException("Speech-to-text is not configured. Call WithSpeech() first.");

		// Delay before listening to allow audio buffer to clear
		if (ListenDelayMs > 0)
		{
			// The delay also runs on the first listen; a cancelled token throws here before the
			// microphone event fires.
			await Task.Delay(ListenDelayMs, cancellationToken);
		}

		OnListening?.Invoke();

		var result = await _speechToText.RecognizeOnceAsync(cancellationToken);

		// A successful result with only whitespace counts as a failure and adds to the no-match
		// count.
		if (result.IsSuccess && !string.IsNullOrWhiteSpace(result.Text))
		{
			_consecutiveNoMatch = 0;
			OnHeard?.Invoke(result.Text);
			return result.Text;
		}

		// Recognition failed
		_consecutiveNoMatch++;
		// For example a reason of NoMatch with no error message becomes "NoMatch: Could not
		// understand".
		var reason = $"{result.Reason}: {result.ErrorMessage ?? "Could not understand"}";
		OnRecognitionFailed?.Invoke(reason);

		// Auto-pause continuous listening after too many failures
		if (_consecutiveNoMatch >= MaxConsecutiveNoMatch)
		{
			_continuousListening = false;
			_consecutiveNoMatch = 0;
			OnContinuousListeningPaused?.Invoke();
		}

		return null;
	}

	/// <summary>
	/// Speaks the given text using text-to-speech.
	/// </summary>
	/// <param name="text">The text to speak.</param>
	/// <param name="isInterrupted">
	/// Optional function that returns true if the user wants to interrupt speech.
	/// The function is polled periodically while speech is playing.
	/// </param>
	/// <param name="cancellationToken">Token to cancel the operation.</param>
	/// <returns>True if speech completed normally, false if interrupted.</returns>
	/// <exception cref="InvalidOperationException">Thrown if voice is not enabled.</exception>
	public async Task<bool> SpeakAsync(string text, Func<bool>? isInterrupted = null, CancellationToken cancellationToken = default)
	{
		if (_textToSpeech == null)
			throw new InvalidOperationException("Text-to-speech is not configured. Call WithSpeech() first.");

		// Without a callback, nothing is polled and the method returns true once speech finishes
		// or throws.
		if (isInterrupted == null)
		{
			// No interruption support, just speak
			await _textToSpeech.SpeakAsync(text, cancellationToken);
			return true;
		}

		// Speak with interruption polling
		using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

		var speakTask = _textToSpeech.SpeakAsync(text, cts.Token);

		// Poll for interruption while speaking
		while (!speakTask.IsCompleted)
		{
			// Polled about every 50 ms, so an interruption can take that long to be noticed.
			if (isInterrupted())
			{
				cts.Cancel();
				OnSpeechInterrupted?.Invoke();

				try
				{
					// Waiting for the cancelled task lets speech stop before returning, so the
					// next listen does not overlap playback.
					await speakTask;
				}
				catch (OperationCanceledException)
				{
					// Expected when interrupted
				}

				return false;
			}

			// The delay uses the caller's token, so outside cancellation throws here while speech
			// may still be ending.
			await Task.Delay(50, cancellationToken);
		}

		await speakTask;
		return true;
	}

	#endregion

	#region High-Level Methods

	/// <summary>
	/// Processes a text prompt using the wrapped assistant.
	/// </summary>
	/// <param name="prompt">The user's prompt.</param>
	/// <param name="speakResponse">If true, speaks the response using text-to-speech.</param>
	/// <param name="isInterrupted">Optional interruption check function (only used if speaking).</param>
	/// <param name="cancellationToken">Token to cancel the operation.</param>
	/// <returns>The assistant's response.</returns>
	public async Task<string> ProcessAsync(string prompt, bool speakResponse = false, Func<bool>? isInterrupted = null, CancellationToken cancellationToken = default)
	{
		// Only the high-level methods check disposal; ListenAsync and SpeakAsync do not.
		if (_disposed) throw new ObjectDisposedException(nameof(SpeechEnabledAssistant));

		try
		{
			OnProcessing?.Invoke();

			var response = await _assistant.ProcessAsync(prompt, cancellationToken);
			OnProcessed?.Invoke(response.Content);

			// When speaking is requested but text-to-speech is missing, the response is returned
			// without speaking and no error is raised.
			if (speakResponse && _textToSpeech != null)
			{
				await SpeakAsync(response.Content, isInterrupted, cancellationToken);

				// Auto-enable continuous listening after speaking (if in voice session)
				if (IsVoiceEnabled)
				{
					_continuousListening = true;
				}
			}

			return response.Content;
		}
		catch (Exception ex)
		{
			OnError?.Invoke(ex.Message);
			throw;
		}
	}

	/// <summary>
	/// Processes an image through vision using the wrapped assistant.
	/// </summary>
	/// <param name="imagePath">Path to the image file.</param>
	/// <param name="prompt">The text prompt to accompany the image.</param>
	/// <param name="speakResponse">If true, speaks the response using text-to-speech.</param>
	/// <param name="isInterrupted">Optional interruption check function (only used if speaking).</param>
	/// <param name="cancellationToken">Token to cancel the operation.</param>
	/// <returns>The assistant's response.</returns>
	public async Task<string> ProcessImageAsync(
		string imagePath,
		string? prompt = null,
		bool speakResponse = false,
		Func<bool>? isInterrupted = null,
		CancellationToken cancellationToken = default)
	{
		if (_disposed) throw new ObjectDisposedException(nameof(SpeechEnabledAssistant));

		try
		{
			OnProcessing?.Invoke();

			var contentParts = new List<ContentPart>();

			// Load image and add to content parts
			var imageContent = await ImageContent.FromFileAsync(imagePath, cancellationToken);
			contentParts.Add(imageContent);

			// Add text prompt
			contentParts.Add(new TextContent(prompt ?? "What is in this image?"));

			var response = await _assistant.ProcessAsync(contentParts, cancellationToken);
			OnProcessed?.Invoke(response.Content);

			if (speakResponse && _textToSpeech != null)
			{
				await SpeakAsync(response.Content, isInterrupted, cancellationToken);

				// Auto-enable continuous listening after speaking (if in voice session)
				if (IsVoiceEnabled)
				{
					_continuousListening = true;
				}
			}

			return response.Content;
		}
		catch (Exception ex)
		{
			OnError?.Invoke(ex.Message);
			throw;
		}
	}

	/// <summary>
	/// Processes a text prompt with streaming support.
	/// </summary>
	/// <param name="prompt">The user's prompt.</param>
	/// <param name="onChunk">Callback for each response chunk.</param>
	/// <param name="speakResponse">If true, speaks the complete response using text-to-speech.</param>
	/// <param name="isInterrupted">Optional interruption check function (only used if speaking).</param>
	/// <param name="cancellationToken">Token to cancel the operation.</param>
	/// <returns>The full response text.</returns>
	public async Task<string> ProcessStreamingAsync(
		string prompt,
		Action<string>? onChunk = null,
		bool speakResponse = false,
		Func<bool>? isInterrupted = null,
		CancellationToken cancellationToken = default)
	{
		if (_disposed) throw new ObjectDisposedException(nameof(SpeechEnabledAssistant));

		try
		{
			OnProcessing?.Invoke();

			var fullResponse = new StringBuilder();

			// Chunks are joined in arrival order; if the stream throws partway, the chunks already
			// sent to onChunk remain delivered.
			await foreach (var chunk in _assistant.ProcessStreamingAsync(prompt, cancellationToken))
			{
				fullResponse.Append(chunk);
				onChunk?.Invoke(chunk);
			}

			var responseText = fullResponse.ToString();
			OnProcessed?.Invoke(responseText);

			if (speakResponse && _textToSpeech != null)
			{
				await SpeakAsync(responseText, isInterrupted, cancellationToken);

				// Auto-enable continuous listening after speaking (if in voice session)
				if (IsVoiceEnabled)
				{
					_continuousListening = true;
				}
			}

			return responseText;
		}
		catch (Exception ex)
		{
			OnError?.Invoke(ex.Message);
			throw;
		}
	}

	#endregion

	#region Voice Loop

	/// <summary>
	/// Runs the voice interaction loop until cancelled.
	/// Handles listening, processing, and speaking in a continuous cycle.
	/// </summary>
	/// <param name="onChunk">Callback for each response chunk (for UI updates).</param>
	/// <param name="isInterrupted">Function that returns true if user wants to interrupt speech.</param>
	/// <param name="shouldExit">Function that returns true if user input indicates exit.</param>
	/// <param name="cancellationToken">Token to cancel the voice loop.</param>
	public async Task RunVoiceLoopAsync(
		Action<string>? onChunk = null,
		Func<bool>? isInterrupted = null,
		Func<string, bool>? shouldExit = null,
		CancellationToken cancellationToken = default)
	{
		if (!IsVoiceEnabled)
			throw new InvalidOperationException("Voice mode is not enabled. Call WithSpeech() first.");

		// The loop forces listening on at the start, even if it was turned off earlier.
		_continuousListening = true;

		while (!cancellationToken.IsCancellationRequested)
		{
			// An automatic pause keeps the loop alive and polls every 100 ms until something turns
			// listening back on.
			if (!_continuousListening)
			{
				await Task.Delay(100, cancellationToken);
				continue;
			}

			// A failed recognition returns null and the loop listens again; the pause rule in
			// ListenAsync ends such runs.
			var input = await ListenAsync(cancellationToken);

			if (input != null)
			{
				// Check for exit commands
				if (shouldExit?.Invoke(input) == true)
					break;

				// Process and speak response
				await ProcessStreamingAsync(input, onChunk, speakResponse: true, isInterrupted, cancellationToken);
			}
		}
	}

	#endregion

	#region State Management

	/// <summary>
	/// Clears the conversation history.
	/// </summary>
	public void ClearHistory() => _assistant.ClearHistory();

	/// <summary>
	/// Removes the last user/assistant message exchange from history.
	/// </summary>
	/// <returns>True if undo was successful.</returns>
	public bool UndoLast() => _assistant.UndoLast();

	/// <summary>
	/// Disposes the speech services if they are disposable.
	/// </summary>
	public void Dispose()
	{
		// Calling this twice is harmless; the second call does nothing.
		if (!_disposed)
		{
			(_speechToText as IDisposable)?.Dispose();
			(_textToSpeech as IDisposable)?.Dispose();
			_disposed = true;
		}
	}

	#endregion
}
