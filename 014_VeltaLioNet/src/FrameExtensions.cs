/*
 * Maps a Frame value to a new framer; any other value yields null, which ClientChannel treats as
 * sending and receiving raw, unframed bytes.
 */
namespace VeltaLio.Net
{
    public static class FrameExtensions
    {
        public static Framer Create(this Frame frame)
        {
            switch (frame)
            {
                case Frame.FrameA:
                    return new FrameA();
                case Frame.FrameB:
                    return new FrameB();
                case Frame.FrameZ:
                    return new FrameZ();
                default:
                    return null;
            }
        }
    }
}
