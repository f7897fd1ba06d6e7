using VeltaLio.Application.Agent.Services.RemoteControl.Unicode;
using VeltaLio.Device.Tools;
using static VeltaLio.Application.Agent.Services.RemoteControl.Unicode.SendInputApi;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>
    /// Injects the technician's mouse through SendInput, in absolute coordinates over the whole
    /// virtual desktop.
    /// </summary>
    internal class MouseInput : IMouseInput
    {
        public bool Supported => true;

        public Result Event(int x, int y, MouseOptions mouse, int data, uint timeOffset)
        {
            uint flags = MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_VIRTUALDESK;
            if (mouse.HasFlag(MouseOptions.Move)) flags |= MOUSEEVENTF_MOVE;
            if (mouse.HasFlag(MouseOptions.LeftDown)) flags |= MOUSEEVENTF_LEFTDOWN;
            if (mouse.HasFlag(MouseOptions.LeftUp)) flags |= MOUSEEVENTF_LEFTUP;
            if (mouse.HasFlag(MouseOptions.RightDown)) flags |= MOUSEEVENTF_RIGHTDOWN;
            if (mouse.HasFlag(MouseOptions.RightUp)) flags |= MOUSEEVENTF_RIGHTUP;
            if (mouse.HasFlag(MouseOptions.MiddleDown)) flags |= MOUSEEVENTF_MIDDLEDOWN;
            if (mouse.HasFlag(MouseOptions.MiddleUp)) flags |= MOUSEEVENTF_MIDDLEUP;
            if (mouse.HasFlag(MouseOptions.Wheel)) flags |= MOUSEEVENTF_WHEEL;
            if (mouse.HasFlag(MouseOptions.HWheel)) flags |= MOUSEEVENTF_HWHEEL;

            var input = new INPUT
            {
                Type = (uint)InputType.Mouse,
                Data = new KeyboardINPUT { Mouse = new MOUSEINPUT { X = x, Y = y, MouseData = (uint)data, Flags = flags, Time = timeOffset } }
            };

            return Send(input) ? Result.Ok : Result.Error;
        }
    }
}
