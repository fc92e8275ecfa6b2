using System.Security.Cryptography;

namespace IF.AI.Assistant.Abstractions;

/// <summary>Marks a tool whose output comes from outside the process and must be fenced as data.</summary>
public interface IUntrustedOutput
{
}

/// <summary>
/// Fences outside text as data: a tag carrying a fresh random nonce on both ends, with any copy
/// of the tag inside the text defused so the text cannot close the fence or open a fake one.
/// </summary>
public static class UntrustedOutputWrapper
{
	/// <summary>Wraps a tool's output.</summary>
	public static string Wrap(string toolName, string text) => Fence("untrusted_output", "tool", toolName, text);

	/// <summary>Wraps an outside source pasted into the context.</summary>
	public static string WrapContext(string label, string text) => Fence("untrusted_context", "source", label, text);

	private static string Fence(string tag, string attribute, string name, string text)
	{
		var nonce = NewNonce();
		var body = (text ?? string.Empty).Replace("<" + tag, "&lt;" + tag).Replace("</" + tag, "&lt;/" + tag);
		var label = (name ?? string.Empty).Replace("\"", "'").Replace("<", "&lt;").Replace(">", "&gt;");
		return $"<{tag} {attribute}=\"{label}\" nonce=\"{nonce}\">\n{body}\n</{tag} nonce=\"{nonce}\">";
	}

	/// <summary>16 random bytes as 32 lowercase hex digits.</summary>
	internal static string NewNonce() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
}
