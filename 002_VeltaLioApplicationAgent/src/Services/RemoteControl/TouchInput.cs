using VeltaLio.Device.Tools;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>
    /// The desktop agent injects no touch; the technician's side then sends mouse input instead.
    /// </summary>
    internal class TouchInput : ITouchInput
    {
        public bool Supported => false;

        public Result Tap(int x, int y, int radius) => Result.Error;

        public Result Hold(int x, int y, int radius) => Result.Error;

        public Result Swipe(int x1, int y1, int x2, int y2, int radius, ushort acceleration) => Result.Error;
    }
}
