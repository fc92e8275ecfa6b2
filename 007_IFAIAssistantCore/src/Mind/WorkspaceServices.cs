/*
 * Keeps at most maxResident service instances per workspace id, ordered by how recently each was
 * used. A dictionary maps each id to its node in a linked list whose head is the most recent
 * entry; GetOrCreate moves a hit to the head, or on a miss calls the factory, inserts at the head
 * and trims from the tail. Every entry removed by trimming, Evict or Dispose is disposed when it
 * implements IDisposable. One lock guards all state, and the factory runs inside it.
 */
using System;
using System.Collections.Generic;
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Core.Mind
{
    /// <summary>
    /// Small, bounded cache for per-workspace composition services.
    /// </summary>
    /// <remarks>
    /// Hosts can register an enormous number of workspaces while only a few are active.
    /// This cache keeps a bounded number of workspace service instances resident in
    /// least-recently-used order and disposes the ones that roll off.
    /// It intentionally has no package, model, runtime, or host dependencies.
    /// </remarks>
    public sealed class WorkspaceServices<T> : IDisposable
        where T : class
    {
        private readonly object _lock = new object();
        private readonly int _maxResident;
        /// <summary>
        /// Head is most recently used and tail is least; _byId points at these same nodes so lookup
        /// and reordering need no list search.
        /// </summary>
        private readonly LinkedList<KeyValuePair<string, T>> _lru = new LinkedList<KeyValuePair<string, T>>();
        /// <summary>
        /// Ordinal comparison makes ids match exactly, case-sensitive and culture-independent.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, T>>> _byId =
            new Dictionary<string, LinkedListNode<KeyValuePair<string, T>>>(StringComparer.Ordinal);
        private bool _disposed;

        public WorkspaceServices(int maxResident)
        {
            if (maxResident < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxResident), "Maximum resident workspace services must be at least 1.");
            }
            _maxResident = maxResident;
        }

        public T GetOrCreate(UnifiedWorkspace workspace, Func<UnifiedWorkspace, T> factory)
        {
            // The cast to object keeps the null check clear of any overloaded == on
            // UnifiedWorkspace.
            if ((object)workspace == null) throw new ArgumentNullException(nameof(workspace));
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            lock (_lock)
            {
                ThrowIfDisposed();
                if (_byId.TryGetValue(workspace.Id, out var node))
                {
                    _lru.Remove(node);
                    _lru.AddFirst(node);
                    return node.Value.Value;
                }

                // Running the factory under the lock stops two callers creating services for one
                // id; if it throws, nothing is added.
                var service = factory(workspace);
                var newNode = new LinkedListNode<KeyValuePair<string, T>>(
                    new KeyValuePair<string, T>(workspace.Id, service));
                _lru.AddFirst(newNode);
                _byId[workspace.Id] = newNode;
                // Example: with maxResident 2 and entries B, A, adding C gives C, B, A, so A is
                // removed from the tail and disposed.
                EvictIfOverCapacity();
                return service;
            }
        }

        public bool Evict(string workspaceId)
        {
            if (workspaceId == null) throw new ArgumentNullException(nameof(workspaceId));
            lock (_lock)
            {
                ThrowIfDisposed();
                if (!_byId.TryGetValue(workspaceId, out var node)) return false;
                _lru.Remove(node);
                _byId.Remove(workspaceId);
                if (node.Value.Value is IDisposable disposable) disposable.Dispose();
                return true;
            }
        }

        public int Count
        {
            get
            {
                lock (_lock) return _byId.Count;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // A repeat call returns quietly; afterwards GetOrCreate and Evict throw
                // ObjectDisposedException.
                if (_disposed) return;
                _disposed = true;
                foreach (var node in _byId.Values)
                {
                    if (node.Value.Value is IDisposable disposable) disposable.Dispose();
                }
                _byId.Clear();
                _lru.Clear();
            }
        }

        private void EvictIfOverCapacity()
        {
            while (_byId.Count > _maxResident)
            {
                var node = _lru.Last;
                if (node == null) return;
                _lru.RemoveLast();
                _byId.Remove(node.Value.Key);
                if (node.Value.Value is IDisposable disposable) disposable.Dispose();
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(WorkspaceServices<T>));
        }
    }
}
