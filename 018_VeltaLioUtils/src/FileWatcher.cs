using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaLio.Utils
{
    /// <summary>
    /// A simple class to read files content as lines.
    /// </summary>
    public class FileWatcher
    {
        private int generation;

        /// <summary>
        ///  Fired when lines are added to file content.
        /// </summary>
        public event EventHandler<string> NewLineAdded;

        /// <summary>
        /// Reads the lines on separate thread as they are added to the file.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>An asynchronous task.</returns>
        public Task StartWatch(string path)
        {
            // Throws on a null path before any task is started.
            path = path.Trim();
            var run = Volatile.Read(ref generation);
            return Task.Run(() =>
            {
                try
                {
                    // the directory path which is necessary to watch changes
                    var directory = Path.GetDirectoryName(path);
                    var filter = Path.GetFileName(path);

                    // The watcher is created before the file is opened so a change made while
                    // seeking to the end still signals the event.
                    using (var fileChangedEvent = new AutoResetEvent(false))
                    using (var watcher = new FileSystemWatcher(directory))
                    {
                        // watch for this filename
                        watcher.Filter = filter;
                        watcher.EnableRaisingEvents = true;
                        watcher.Changed += (s, e) =>
                        {
                            // notify the wating reader to move forward and read the new line.
                            fileChangedEvent.Set();
                        };

                        // Open the file in Read only mode.
                        using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var size = fileStream.Length;
                            // Starts at the current end so only lines appended after the call are
                            // reported, never existing content.
                            fileStream.Seek(size, SeekOrigin.Begin);

                            using (var reader = new StreamReader(fileStream))
                            {
                                string line = string.Empty;
                                var pending = new StringBuilder();
                                while (run == Volatile.Read(ref generation))
                                {
                                    // read char by char so a line is reported only once its newline is written.
                                    var ch = reader.Read();
                                    if (ch == '\n')
                                    {
                                        if (pending.Length > 0 && pending[pending.Length - 1] == '\r')
                                        {
                                            pending.Length--;
                                        }
                                        line = pending.ToString();
                                        pending.Clear();
                                        NewLineAdded?.Invoke(this, line);
                                    }
                                    else if (ch != -1)
                                    {
                                        pending.Append((char)ch);
                                    }
                                    else
                                    {
                                        // wait for the new file change event to happen with an acceptable timeout
                                        fileChangedEvent.WaitOne(1000);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The task ends faulted, so the caller learns that watching failed or stopped.
                    throw;
                }
            });
        }

        /// <summary>
        /// Stops the watcher.
        /// </summary>
        public void StopWatch()
        {
            Interlocked.Increment(ref generation);
        }
    }
}
