/*
 * Carries a cursor type and the point it applies to, both fixed at construction and exposed
 * read-only.
 */
using VeltaLio.Tools.RemoteControl.BearerMessages;
using System.Drawing;

namespace VeltaLio.Device.Tools
{
	public class CursorTypeChangedEventArgs
	{
		public CursorTypeChangedEventArgs(CursorType cursorType, Point point)
		{
			CursorType = cursorType;
			CursorPoint = point;
		}

		public CursorType CursorType { get; }
		public Point CursorPoint { get; }
	}
}
