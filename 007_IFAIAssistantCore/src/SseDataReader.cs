/*
 * Splits a UTF-8 stream into lines through a fixed 8192-char buffer and returns each "data: "
 * payload in turn. Each refill of the buffer is raced against an idle timeout and counted toward a
 * total-character cap. A separate cap bounds the length of each line. Once the stream ends or
 * sends "[DONE]", every later call returns null.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Reads an OpenAI-style Server-Sent Events stream and yields the data payloads.
/// Charges every character read against a shared total, enforces a
/// per-line cap, and arms a per-read idle timeout that force-closes a stalled
/// stream rather than hanging the caller.
/// </summary>
internal sealed class SseDataReader : IDisposable
{
	private const string DataPrefix = "data: ";
	private const string DoneMarker = "[DONE]";
	private readonly StreamReader _reader;
	private readonly char[] _buffer = new char[8192];
	private readonly StringBuilder _line = new StringBuilder();
	private readonly long _maxTotalChars;
	private readonly int _maxLineChars;
	private readonly TimeSpan _idleTimeout;
	private int _bufferLength;
	private int _bufferPosition;
	private long _totalChars;
	private bool _finished;

	public SseDataReader(Stream stream, long maxTotalChars, int maxLineChars, TimeSpan idleTimeout)
	{
		this._reader = new StreamReader(stream, Encoding.UTF8);
		this._maxTotalChars = maxTotalChars;
		this._maxLineChars = maxLineChars;
		this._idleTimeout = idleTimeout;
	}

	/// <summary>
	/// Lines without the exact "data: " prefix, including blank separators and other SSE fields,
	/// are skipped.
	/// </summary>
	public async Task<string> ReadDataAsync(CancellationToken cancellationToken)
	{
		while (!this._finished)
		{
			string line = await this.ReadLineAsync(cancellationToken);
			// End of stream and the done marker both set _finished, so later calls return null
			// without touching the reader.
			if (line == null) { this._finished = true; break; }

			if (!line.StartsWith(DataPrefix, StringComparison.Ordinal)) continue;

			string data = line.Substring(DataPrefix.Length);
			if (data == DoneMarker) { this._finished = true; break; }

			return data;
		}

		return null;
	}

	private async Task<string> ReadLineAsync(CancellationToken cancellationToken)
	{
		this._line.Clear();

		while (true)
		{
			if (this._bufferPosition == this._bufferLength)
			{
				cancellationToken.ThrowIfCancellationRequested();
				int chars = await this.ReadWithIdleTimeoutAsync(cancellationToken).ConfigureAwait(false);
				this._bufferLength = chars;
				this._bufferPosition = 0;

				// A last line with no trailing newline is still returned; null means end of stream
				// with nothing pending.
				if (this._bufferLength == 0) return this._line.Length > 0 ? this._line.ToString() : null;

				// The whole chunk is counted as soon as it is read, not as lines are consumed.
				// With a cap of 10000, the second 8192-char refill (16384 in total) throws.
				this._totalChars += this._bufferLength;
				if (this._totalChars > this._maxTotalChars) throw new InvalidOperationException($"Stream exceeded {this._maxTotalChars} characters.");
			}

			char ch = this._buffer[this._bufferPosition++];
			if (ch == '\n')
			{
				// Strips the carriage return of a CRLF ending so both line styles give the same
				// text.
				if (this._line.Length > 0 && this._line[this._line.Length - 1] == '\r') this._line.Length--;
				return this._line.ToString();
			}

			this._line.Append(ch);
			// The check follows the append, so a line of exactly maxLineChars is accepted and one
			// more char throws.
			if (this._line.Length > this._maxLineChars) throw new InvalidOperationException($"Stream line exceeded {this._maxLineChars} characters.");
		}
	}

	private async Task<int> ReadWithIdleTimeoutAsync(CancellationToken cancellationToken)
	{
		Task<int> read = this._reader.ReadAsync(this._buffer, 0, this._buffer.Length);
		// The delay shares the caller's token, so cancellation ends the race and surfaces as
		// OperationCanceledException instead of a timeout.
		Task idle = Task.Delay(this._idleTimeout, cancellationToken);
		Task completed = await Task.WhenAny(read, idle).ConfigureAwait(false);
		if (!ReferenceEquals(completed, read))
		{
			// The abandoned read keeps running; this continuation observes its exception so a
			// later fault is not left unobserved.
			_ = read.ContinueWith(static t => t.Exception,
				TaskContinuationOptions.OnlyOnFaulted);
			cancellationToken.ThrowIfCancellationRequested();
			throw new TimeoutException($"Stream sent nothing for {this._idleTimeout.TotalSeconds:0} s.");
		}
		return await read.ConfigureAwait(false);
	}

	public void Dispose() => this._reader.Dispose();
}
