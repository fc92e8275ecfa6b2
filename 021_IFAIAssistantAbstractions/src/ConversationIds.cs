using System.Globalization;
using System.Text.Json;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Creates, validates and reads conversation identifiers carried in extension data.
/// </summary>
public static class ConversationIds
{
	/// <summary>The extension-data key under which a conversation id is stored.</summary>
	public const string ExtensionDataKey = "conversation_id";

	/// <summary>Creates a new conversation id in GUID "D" format.</summary>
	public static string NewId()
	{
		// The "D" format is the one IsValid accepts: 32 hex digits in 8-4-4-4-12 hyphenated
		// groups, no braces, 36 characters.
		return Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture);
	}

	/// <summary>Gets a value indicating whether <paramref name="value"/> is a GUID in "D" format.</summary>
	public static bool IsValid(string? value)
	{
		return value != null && Guid.TryParseExact(value, "D", out _);
	}

	/// <summary>
	/// Reads a valid conversation id from an extension-data bag, or returns null when the
	/// bag is not a dictionary, has no id, or holds an invalid one.
	/// </summary>
	public static string? Read(object? bag)
	{
		if (bag is not IDictionary<string, object?> dictionary)
		{
			return null;
		}

		if (!dictionary.TryGetValue(ExtensionDataKey, out object? raw))
		{
			return null;
		}

		return ExtractValidId(raw);
	}

	/// <summary>
	/// Extracts an id from a string, a GUID, or a JSON string element, returning it only when valid.
	/// </summary>
	private static string? ExtractValidId(object? raw)
	{
		// A JsonElement shows up when the bag came from System.Text.Json deserialization into
		// object. Non-string kinds such as numbers yield null. Valid ids are returned as stored,
		// not normalised, so their letter case is kept.
		string? candidate = raw switch
		{
			string text => text,
			Guid guid => guid.ToString("D", CultureInfo.InvariantCulture),
			JsonElement { ValueKind: JsonValueKind.String } element => element.GetString(),
			_ => null,
		};

		if (!IsValid(candidate))
		{
			return null;
		}

		return candidate;
	}
}
