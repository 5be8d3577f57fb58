using System;
using System.Collections.Concurrent;
using System.Text;
namespace DefenseManager.Core
{
    /// <summary>
    /// Lines waiting to reach disk. Each thread may add.
    /// <para>The time is taken the instant the line is added rather than when the writer
    /// reaches it: a worker thread's entry can land on disk after a later main-thread entry,
    /// and every line of this log carries its own time.</para>
    /// </summary>
    public sealed class LogLines
    {
        private readonly ConcurrentQueue<(DateTime at, string text)> _waiting = new();
        private const string StampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public void Add(DateTime atUtc, string message) => _waiting.Enqueue((atUtc, message));

        /// <summary>Everything waiting, each line stamped with the local time it was added, or null when nothing is there.</summary>
        public string? Take()
        {
            if (_waiting.IsEmpty) return null;
            var lines = new StringBuilder();
            while (_waiting.TryDequeue(out var line)) lines.Append(line.at.ToLocalTime().ToString(StampFormat)).Append(' ').Append(line.text).Append(Environment.NewLine);
            return lines.Length > 0 ? lines.ToString() : null;
        }
    }
}
