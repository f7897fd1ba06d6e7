using System;
using System.Drawing;
using System.Linq;
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Injects the technician's mouse at desktop coordinates. The mouse (and touch) takes absolute
    /// 16-bit coordinates over the area of all displays, so the point is scaled onto 0..0xffff.
    /// </summary>
    internal class InputInjectionController
    {
        private readonly IInput input;
        private readonly Func<Rectangle[]> getDisplaysBounds;

        public InputInjectionController(IInput input, Func<Rectangle[]> getDisplaysBounds)
        {
            this.input = input;
            this.getDisplaysBounds = getDisplaysBounds;
        }

        /// <summary>
        /// The message's event types have the bit values of MouseOptions.
        /// </summary>
        public Result SendMouseCoordinates(int x, int y, MouseEventType mouseEvent, int data, uint timeOffset)
        {
            var mouse = input?.Mouse;
            if (mouse == null || !mouse.Supported)
            {
                return Result.Error;
            }

            var absolute = ToAbsolute(x, y);
            return absolute.HasValue ? mouse.Event(absolute.Value.X, absolute.Value.Y, (MouseOptions)mouseEvent, data, timeOffset) : Result.Error;
        }

        /// <summary>
        /// A desktop point in absolute 16-bit coordinates over the area of all displays, as the
        /// mouse and touch input take it; null without displays.
        /// </summary>
        public Point? ToAbsolute(int x, int y)
        {
            var bounds = getDisplaysBounds();
            if (bounds.Length == 0)
            {
                return null;
            }

            var desktop = bounds.Aggregate(Rectangle.Union);
            return new Point((int)((x - desktop.Left) * 0xffffL / Math.Max(1, desktop.Width - 1)),
                (int)((y - desktop.Top) * 0xffffL / Math.Max(1, desktop.Height - 1)));
        }
    }
}
