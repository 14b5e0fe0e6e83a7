using System;
using System.Collections.Generic;

namespace Torlavex.Common.Utils
{
    /// <summary>Allows at most maxRequests requests per key within any span of the window's length.</summary>
    public class RateLimiter
    {
        private readonly int _maxRequests;
        private readonly TimeSpan _window;
        private readonly Dictionary<string, Queue<DateTime>> _requests = new Dictionary<string, Queue<DateTime>>();

        public RateLimiter(int maxRequests, TimeSpan window)
        {
            _maxRequests = maxRequests;
            _window = window;
        }

        /// <summary>Counts the request and returns true, or returns false when the key is over its limit.</summary>
        public bool CheckRequest(string key)
        {
            lock (_requests)
            {
                if (!_requests.TryGetValue(key, out var times)) _requests[key] = times = new Queue<DateTime>();
                var now = DateTime.UtcNow;
                while (times.Count > 0 && now - times.Peek() >= _window) times.Dequeue();
                if (times.Count >= _maxRequests) return false;
                times.Enqueue(now);
                return true;
            }
        }
    }
}
