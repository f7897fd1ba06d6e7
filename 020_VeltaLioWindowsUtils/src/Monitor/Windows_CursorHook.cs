using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Windows.Utils.Monitor
{
    /// <summary>
    /// Watches the shape of the mouse cursor on this desktop. Windows reports a new cursor as a
    /// name change of the cursor object; the hook is out of context, so its callback runs on the
    /// thread that called Start, from that thread's message loop (the agent's dispatcher).
    /// </summary>
    public class Windows_CursorHook
    {
        public static Windows_CursorHook Instance { get; } = new Windows_CursorHook();

        /// <summary>
        /// Raised with the new shape and the cursor's screen position (hot spot).
        /// </summary>
        public event EventHandler<(CursorType CursorType, int X, int Y)> CursorChanged;

        /// <summary>
        /// The shape last seen; Unknown for a cursor that is not a system cursor.
        /// </summary>
        public CursorType CurrentCursor { get; private set; } = CursorType.Unknown;

        private static readonly Dictionary<int, CursorType> SystemCursorIds = new Dictionary<int, CursorType>
        {
            { 32512, CursorType.Arrow }, { 32513, CursorType.IBeam }, { 32514, CursorType.Wait },
            { 32515, CursorType.Cross }, { 32516, CursorType.UpArrow }, { 32631, CursorType.Pen },
            { 32642, CursorType.SizeNWSE }, { 32643, CursorType.SizeNESW }, { 32644, CursorType.SizeWE },
            { 32645, CursorType.SizeNS }, { 32646, CursorType.SizeAll }, { 32648, CursorType.No },
            { 32649, CursorType.Hand }, { 32650, CursorType.AppStarting }, { 32651, CursorType.Help },
        };

        private readonly object _lock = new object();
        // Held here so the delegate the hook calls is not collected while the hook is set.
        private readonly User32.WinEventDelegate _callback;
        private Dictionary<IntPtr, CursorType> _cursors;
        private IntPtr _hook = IntPtr.Zero;

        private Windows_CursorHook()
        {
            _callback = OnWinEvent;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_hook != IntPtr.Zero)
                {
                    return;
                }

                _cursors = new Dictionary<IntPtr, CursorType>();
                foreach (var systemCursor in SystemCursorIds)
                {
                    var handle = User32.LoadCursor(IntPtr.Zero, new IntPtr(systemCursor.Key));
                    if (handle != IntPtr.Zero)
                    {
                        _cursors[handle] = systemCursor.Value;
                    }
                }

                _hook = User32.SetWinEventHook(User32.EVENT_OBJECT_NAMECHANGE, User32.EVENT_OBJECT_NAMECHANGE, IntPtr.Zero, _callback, 0, 0, User32.WINEVENT_OUTOFCONTEXT);
                Logger.LogVerbose(nameof(Windows_CursorHook), nameof(Start), $"Cursor hook set: {_hook != IntPtr.Zero}");
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_hook == IntPtr.Zero)
                {
                    return;
                }

                User32.UnhookWinEvent(_hook);
                _hook = IntPtr.Zero;
                Logger.LogVerbose(nameof(Windows_CursorHook), nameof(Stop), "Cursor hook removed");
            }
        }

        private void OnWinEvent(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            if (idObject != User32.OBJID_CURSOR)
            {
                return;
            }

            var info = new User32.CURSORINFO { cbSize = Marshal.SizeOf(typeof(User32.CURSORINFO)) };
            if (!User32.GetCursorInfo(ref info) || (info.flags & User32.CURSOR_SHOWING) == 0)
            {
                return;
            }

            var cursorType = _cursors.TryGetValue(info.hCursor, out var type) ? type : CursorType.Unknown;
            if (cursorType == CurrentCursor)
            {
                return;
            }

            CurrentCursor = cursorType;
            CursorChanged?.Invoke(this, (cursorType, info.ptScreenPos.X, info.ptScreenPos.Y));
        }
    }
}
