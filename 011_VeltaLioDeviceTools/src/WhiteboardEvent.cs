/*
 * Describes one whiteboard drawing action for a display and passes it through a static event to
 * every current subscriber; each field is public and mutable.
 */
using System;
using System.Drawing;
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Device.Tools
{
    public class WhiteboardInfo
    {
        public int displayId;

        public enum WhiteBoardCommand
        {
            Point,
            Line,
            Rectangle,
            Ellipse,
            FreeHand,
            DrawImage,
            Image,
            Clear,
        }

        /// <summary>
        /// Starts as a new instance, so it is non-null unless reassigned.
        /// </summary>
        public WhiteBoardCoordinates coordinates = new WhiteBoardCoordinates();
        public WhiteBoardCommand command;
        public Color color;
        public float thickness;
        public bool bStroke;
        public Rectangle[] BoundsArr;
    }

    public static class WhiteBoardEvent
    {
        public static event Action<WhiteboardInfo> Event = null;
        public static void RaiseEvent(WhiteboardInfo info)
        {
            // With no subscribers, the null-conditional call does nothing instead of throwing.
            Event?.Invoke(info);
        }
    }
}
