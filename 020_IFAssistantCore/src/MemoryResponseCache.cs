/*
 * Keeps LLM responses in a concurrent dictionary keyed by the trimmed, lower-cased prompt, each
 * entry carrying an absolute UTC expiry. Every method finishes synchronously and returns an
 * already completed task.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace IF.Assistant.Core;

/// <summary>
/// Simple in-memory cache for LLM responses.
/// </summary>
public sealed class MemoryResponseCache : IResponseCache
{
    private readonly ConcurrentDictionary<string, CacheEntry> _cache = new();

    public Task<string?> GetAsync(string prompt, CancellationToken cancellationToken = default)
    {
        var key = NormalizeKey(prompt);

        // An expired entry is removed only when a read finds it, so stale entries that are never
        // read again stay until RemoveAsync or ClearAsync.
        if (_cache.TryGetValue(key, out var entry))
        {
            if (entry.ExpiresAt > DateTime.UtcNow)
            {
                return Task.FromResult<string?>(entry.Response);
            }
            // Entry expired, remove it
            _cache.TryRemove(key, out _);
        }

        return Task.FromResult<string?>(null);
    }

    public Task SetAsync(string prompt, string response, TimeSpan ttl, CancellationToken cancellationToken = default)
    {
        var key = NormalizeKey(prompt);
        // Expiry is fixed at write time, so a zero or negative ttl makes the next read miss.
        var entry = new CacheEntry(response, DateTime.UtcNow + ttl);

        // This overwrites any earlier entry, so prompts that differ only in case or outer
        // whitespace share one slot.
        _cache[key] = entry;

        return Task.CompletedTask;
    }

    public Task RemoveAsync(string prompt, CancellationToken cancellationToken = default)
    {
        var key = NormalizeKey(prompt);
        _cache.TryRemove(key, out _);
        return Task.CompletedTask;
    }

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        _cache.Clear();
        return Task.CompletedTask;
    }

    private static string NormalizeKey(string prompt)
    {
        // Normalize whitespace and case for cache key
        return prompt.Trim().ToLowerInvariant();
    }

    private sealed record CacheEntry(string Response, DateTime ExpiresAt);
}
