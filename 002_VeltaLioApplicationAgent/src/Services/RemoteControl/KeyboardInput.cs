using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using VeltaLio.Application.Agent.Services.RemoteControl.Unicode;
using VeltaLio.Device.Tools;
using static VeltaLio.Application.Agent.Services.RemoteControl.Unicode.SendInputApi;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>
    /// Injects the technician's keys through SendInput: text as Unicode characters, keys as
    /// virtual-key codes. Ctrl+Alt+Del is passed on as WindowsInput.SasEvent.
    /// </summary>
    internal class KeyboardInput : IKeyboardInput
    {
        private const ushort VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_DELETE = 0x2E, VK_LWIN = 0x5B, VK_RWIN = 0x5C;
        private const uint KLF_NOTELLSHELL = 0x80;

        private readonly HashSet<ushort> pressed = new HashSet<ushort>();
        private KeyCodeMapping keyCodeMap;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadKeyboardLayout(string pwszKLID, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        public bool Supported => true;

        public Result Text(string unicode)
        {
            var inputs = (unicode ?? string.Empty).SelectMany(c => new[] { Key(0, c, KeyboardFlag.Unicode), Key(0, c, KeyboardFlag.Unicode | KeyboardFlag.KeyUp) }).ToArray();
            return inputs.Length == 0 || Send(inputs) ? Result.Ok : Result.Error;
        }

        public Result SetKeyCodes(KeyCodeMapping keyCodeMap)
        {
            this.keyCodeMap = keyCodeMap;
            return Result.Ok;
        }

        /// <summary>
        /// Key codes are virtual keys, translated through the mapping set by SetKeyCodes when it
        /// has them.
        /// </summary>
        public Result Keys(int deviceId, IEnumerable<KeyEvent> keys)
        {
            foreach (var key in keys)
            {
                if (key.Delay > 0)
                    Thread.Sleep(key.Delay);

                int mapped = keyCodeMap?.GetKeyCode(key.KeyCode) ?? -1;
                ushort vk = mapped >= 0 ? (ushort)mapped : key.KeyCode;

                if (key.Event != KeyEventType.Up && vk == VK_DELETE && pressed.Contains(VK_CONTROL) && pressed.Contains(VK_MENU))
                {
                    WindowsInput.RaiseSasEvent();
                    continue;
                }

                bool sent = true;
                if (key.Event != KeyEventType.Up)
                {
                    sent &= Send(Key(vk, 0, 0));
                    pressed.Add(vk);
                }
                if (key.Event != KeyEventType.Down)
                {
                    sent &= Send(Key(vk, 0, KeyboardFlag.KeyUp));
                    pressed.Remove(vk);
                }
                if (!sent)
                    return Result.Error;
            }
            return Result.Ok;
        }

        /// <summary>
        /// The characters the layout (a KLID such as "00000409") gives for the printable virtual
        /// keys, as JSON: virtual key to character.
        /// </summary>
        public Result GetKeyboardLayoutMapping(string layoutCode, out string layoutMapping)
        {
            layoutMapping = null;
            IntPtr layout = LoadKeyboardLayout(layoutCode, KLF_NOTELLSHELL);
            if (layout == IntPtr.Zero)
                return Result.Error;

            var mapping = new Dictionary<string, string>();
            var keyState = new byte[256];
            var buffer = new StringBuilder(4);
            for (uint vk = 0x20; vk <= 0xE2; vk++)
            {
                // The buffer is not terminated, so only the characters counted are taken.
                int count = ToUnicodeEx(vk, MapVirtualKeyEx(vk, 0, layout), keyState, buffer.Clear(), buffer.Capacity, 0, layout);
                if (count > 0)
                    mapping[vk.ToString()] = buffer.ToString(0, Math.Min(count, buffer.Capacity));
            }

            layoutMapping = JsonConvert.SerializeObject(mapping);
            return Result.Ok;
        }

        /// <summary>
        /// Releases the modifier keys and every key still held down.
        /// </summary>
        public Result ResetKeyboard()
        {
            var keys = pressed.Union(new[] { VK_SHIFT, VK_CONTROL, VK_MENU, VK_LWIN, VK_RWIN }).ToArray();
            pressed.Clear();
            return Send(keys.Select(vk => Key(vk, 0, KeyboardFlag.KeyUp)).ToArray()) ? Result.Ok : Result.Error;
        }

        private static INPUT Key(ushort vk, ushort scan, KeyboardFlag flags)
        {
            return new INPUT
            {
                Type = (uint)InputType.Keyboard,
                Data = new KeyboardINPUT { Keyboard = new KEYBDINPUT { KeyCode = vk, Scan = scan, Flags = (uint)flags } }
            };
        }
    }
}
