/*
 * Sends every message to the BepInEx log at once, as an error when HookFailure.Is recognises it,
 * and stores it with a UTC time in LogLines. A background thread sleeps on an AutoResetEvent that
 * each Write sets, then takes everything waiting and appends it to the file in one write. The
 * thread and the ProcessExit handler write under the same lock, so a flush at exit never
 * interleaves with the thread's. Every step swallows its exceptions, so logging never throws into
 * the caller.
 */
using System;
using System.IO;
using System.Threading;
using BepInEx.Logging;
using DefenseManager.Core;

namespace DefenseManager.Adapters
{
    /// <summary>
    /// The manager's log: each line goes to the BepInEx log at once, and is stored to be appended to
    /// a shared file by a thread of its own, once more when the process exits.
    /// </summary>
    internal sealed class DefenseLog
    {
        /// <summary>How long to wait for the writer when the process exits, in milliseconds.</summary>
        private const int QuitWaitMilliseconds = 2000;

        private readonly ManualLogSource _bepinex;
        private readonly string _path;
        private readonly object _gate = new object();
        private readonly LogLines _lines = new LogLines();
        /// <summary>
        /// Auto-reset: several Sets before the thread wakes count as one wake, which is why each
        /// wake writes all waiting lines and not just one.
        /// </summary>
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);

        public DefenseLog(ManualLogSource bepinex, string path)
        {
            _bepinex = bepinex;
            _path = path;
            try
            {
                // A background thread does not keep the process alive, so lines still waiting at
                // exit are left to WriteOnQuit.
                var writer = new Thread(WriteLoop)
                {
                    IsBackground = true,
                    Name = "Defense Manager log",
                };
                writer.Start();
                AppDomain.CurrentDomain.ProcessExit += WriteOnQuit;
            }
            catch (Exception)
            {
                // The log is not worth failing the manager for
            }
        }

        /// <summary>Write a line to the window and store it for the file.</summary>
        public void Write(string message)
        {
            try
            {
                if (HookFailure.Is(message))
                    _bepinex.LogError(message);
                else
                    _bepinex.LogInfo(message);
            }
            catch (Exception)
            {
                // A line the BepInEx log cannot take is dropped there
            }

            try
            {
                _lines.Add(DateTime.UtcNow, message);
                _wake.Set();
            }
            catch (Exception)
            {
                // The file misses the line, the window has it
            }
        }

        /// <summary>Write what has been stored each time a line comes in, on the writer thread.</summary>
        private void WriteLoop()
        {
            try
            {
                while (true)
                {
                    _wake.WaitOne();
                    WriteWaiting();
                }
            }
            catch (Exception)
            {
                // Nothing here was meant to take the game down
            }
        }

        /// <summary>
        /// If the writer thread holds the lock for longer than the wait, lines stored after its
        /// last Take never reach the file.
        /// </summary>
        private void WriteOnQuit(object sender, EventArgs e)
        {
            // A bounded wait, so the process is not kept from closing
            if (!Monitor.TryEnter(_gate, QuitWaitMilliseconds))
                return;
            try { WriteWaitingLocked(); }
            finally { Monitor.Exit(_gate); }
        }

        private void WriteWaiting()
        {
            lock (_gate)
                WriteWaitingLocked();
        }

        private void WriteWaitingLocked()
        {
            try
            {
                // When Take gives null nothing is waiting, and the file is not opened.
                string text = _lines.Take();
                if (text == null)
                    return;
                // The file is opened and closed on every write, so no handle is held in between,
                // and FileShare.ReadWrite lets other processes keep it open to read or write
                // meanwhile.
                using (var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream))
                    writer.Write(text);
            }
            catch (Exception)
            {
                // Losing the file loses nothing the game needs
            }
        }
    }
}
