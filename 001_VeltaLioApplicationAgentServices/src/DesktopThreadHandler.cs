using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Helper;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// One worker thread that runs capture, input and power calls. Windows requires such calls to
    /// come from a thread attached to the input desktop, which changes (for example to the logon
    /// desktop), so the worker moves onto the current input desktop before each call.
    /// </summary>
    public class DesktopThreadHandler
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;
        private readonly bool followInputDesktop;
        private IntPtr inputDesktop = IntPtr.Zero;

        /// <param name="name">Name of the worker thread.</param>
        /// <param name="followInputDesktop">Whether the worker moves onto the input desktop before each call.</param>
        public DesktopThreadHandler(string name, bool followInputDesktop)
        {
            this.followInputDesktop = followInputDesktop;
            thread = new Thread(Run) { Name = name, IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Runs the action on the worker thread and waits for it; an exception it throws is
        /// rethrown here. A call from the worker thread itself runs at once.
        /// </summary>
        public void EnsureDesktopContext(Action action)
        {
            EnsureDesktopContext<object>(() => { action(); return null; });
        }

        public T EnsureDesktopContext<T>(Func<T> func)
        {
            if (Thread.CurrentThread == thread)
                return func();

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                });
                done.Wait();
            }

            error?.Throw();
            return result;
        }

        /// <summary>
        /// Lets queued calls finish and ends the worker; later calls throw InvalidOperationException.
        /// </summary>
        public void Stop()
        {
            work.CompleteAdding();
            if (Thread.CurrentThread != thread)
                thread.Join();
        }

        private void Run()
        {
            foreach (var action in work.GetConsumingEnumerable())
            {
                if (followInputDesktop)
                {
                    try
                    {
                        // The handle stays open while the thread is on that desktop and is
                        // closed once the thread has moved to the next one.
                        var desktop = DesktopHelper.Instance.EnsureInputDesktop();
                        if (desktop != IntPtr.Zero)
                        {
                            if (inputDesktop != IntPtr.Zero)
                                User32.CloseDesktop(inputDesktop);
                            inputDesktop = desktop;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(nameof(DesktopThreadHandler), nameof(Run), ex);
                    }
                }

                action();
            }
        }
    }
}
