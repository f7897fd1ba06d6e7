/*
 * Token source that sets IsDisposed once base disposal has run, so holders can check it before
 * touching the token.
 */
namespace VeltaLio.Net
{
    using System.Threading;

    public class CancellationTokenSourceEx : CancellationTokenSource
    {
        public bool IsDisposed { get; private set; } = false;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.IsDisposed = true;
        }
    }
}
