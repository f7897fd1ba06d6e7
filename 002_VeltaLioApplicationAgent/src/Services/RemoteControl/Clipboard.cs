using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using VeltaLio.Device.Tools;
using VeltaLio.Diagnostics;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>
    /// The device clipboard, shared with the technician as text and HTML. The clipboard is only
    /// usable from a single-threaded apartment, so every access runs on one STA thread, which also
    /// watches for copies made on the device.
    /// </summary>
    internal class Clipboard : IClipboard
    {
        private const int PollIntervalMs = 1000;

        private Thread thread;
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private readonly Queue<Action> work = new Queue<Action>();
        private string lastText;

        public event Action<ClipboardDataObject> Event;

        public bool Supported => true;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Starts watching; each new text copied on the device raises Event once.
        /// </summary>
        public bool RegisterClipboardCopyEvents()
        {
            Run(() => lastText = ReadText());
            return true;
        }

        public Result SetText(ClipboardDataObject clipboardData)
        {
            return Run(() =>
            {
                var data = new DataObject();
                data.SetText(clipboardData.PlainText ?? string.Empty, TextDataFormat.UnicodeText);
                if (clipboardData.DataFormat == ClipboardFormat.Html && !string.IsNullOrEmpty(clipboardData.HtmlText))
                    data.SetText(clipboardData.HtmlText, TextDataFormat.Html);
                System.Windows.Forms.Clipboard.SetDataObject(data, true);
                // The technician's own text is not sent back as a device copy.
                lastText = clipboardData.PlainText ?? string.Empty;
            }) ? Result.Ok : Result.Error;
        }

        public IEnumerable<ClipboardFormat> GetSupportedClipboardFormat()
        {
            return new[] { ClipboardFormat.Text, ClipboardFormat.Html };
        }

        public void Dispose()
        {
            IsDisposed = true;
            wake.Set();
        }

        /// <summary>
        /// Runs the action on the clipboard thread and waits for it; false when it failed.
        /// </summary>
        private bool Run(Action action)
        {
            bool ok = false;
            using (var done = new ManualResetEventSlim())
            {
                lock (work)
                {
                    if (thread == null)
                    {
                        thread = new Thread(Loop) { IsBackground = true, Name = nameof(Clipboard) };
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                    }
                    work.Enqueue(() =>
                    {
                        try { action(); ok = true; }
                        catch (Exception ex) { Logger.LogError(nameof(Clipboard), nameof(Run), ex); }
                        finally { done.Set(); }
                    });
                }
                wake.Set();
                done.Wait();
            }
            return ok;
        }

        private void Loop()
        {
            while (!IsDisposed)
            {
                wake.WaitOne(PollIntervalMs);
                while (true)
                {
                    Action action;
                    lock (work)
                    {
                        if (work.Count == 0)
                            break;
                        action = work.Dequeue();
                    }
                    action();
                }

                if (lastText != null && !IsDisposed)
                    CheckForCopy();
            }
        }

        private void CheckForCopy()
        {
            try
            {
                var text = ReadText();
                if (text == lastText)
                    return;

                lastText = text;
                var html = System.Windows.Forms.Clipboard.ContainsText(TextDataFormat.Html) ? System.Windows.Forms.Clipboard.GetText(TextDataFormat.Html) : null;
                Event?.Invoke(new ClipboardDataObject
                {
                    DataFormat = html != null ? ClipboardFormat.Html : ClipboardFormat.Text,
                    PlainText = text,
                    HtmlText = html
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(Clipboard), nameof(CheckForCopy), ex);
            }
        }

        private static string ReadText()
        {
            return System.Windows.Forms.Clipboard.ContainsText() ? System.Windows.Forms.Clipboard.GetText() : string.Empty;
        }
    }
}
