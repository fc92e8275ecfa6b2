namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Marks assistant-client decorator classes that perform no network I/O — only
/// in-process substrate/mind work.
///
/// <para>
/// <c>Inherited = false</c>, so a class deriving from a local-only decorator does not
/// carry the marker unless it declares it itself.
/// </para>
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class LocalOnlyAttribute : Attribute
{
}
