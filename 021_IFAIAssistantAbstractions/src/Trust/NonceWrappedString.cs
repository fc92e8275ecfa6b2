namespace IF.AI.Assistant.Abstractions.Trust;

/// <summary>
/// Outside text held only in its fenced form: markup in it is escaped and the fence carries a
/// fresh random nonce, so the text can neither close its block nor forge another.
/// </summary>
public sealed class NonceWrappedString
{
	private NonceWrappedString(string nonce, string envelope)
	{
		Nonce = nonce;
		Envelope = envelope;
	}

	/// <summary>Gets the nonce of this fence.</summary>
	public string Nonce { get; }

	/// <summary>Gets the fenced text, safe to place in a prompt.</summary>
	public string Envelope { get; }

	public static NonceWrappedString Wrap(string label, string text)
	{
		var nonce = UntrustedOutputWrapper.NewNonce();
		return new NonceWrappedString(nonce, $"<data label=\"{Escape(label).Replace("\"", "&quot;")}\" nonce=\"{nonce}\">\n{Escape(text)}\n</data nonce=\"{nonce}\">");
	}

	public override string ToString() => Envelope;

	private static string Escape(string? text) =>
		(text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
