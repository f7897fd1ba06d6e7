/*
 * Lets one caller block or await until a reply matching this handle's sequence number arrives.
 * SetResponse stores the reply and signals both a reset event, used by Wait, and a task source,
 * used by WaitAsync. A waiting flag admits one waiter at a time, and Dispose ends further waits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaLio.Net
{
    public class ResponseWaitHandle<T>: IDisposable
    {
        private ManualResetEventSlim resWaitHandle;
        private TaskCompletionSource<bool> tcs;
        /// <summary>
        /// Holds 1 while a Wait or WaitAsync call is in progress and 0 otherwise; the atomic swap
        /// makes a second concurrent caller get false at once.
        /// </summary>
        private int waiting;
        public ResponseWaitHandle(int seqNo)
        {
            resWaitHandle = new ManualResetEventSlim(false);
            SequenceNumber = seqNo;
            tcs = new TaskCompletionSource<bool>();
        }

        public int SequenceNumber { get; private set; }
        public T Response { get; private set; }
        public bool IsWaiting { get { return this.waiting == 1; } }

        public bool Wait(int ms)
        {
            if (IsDisposed)
                return false;

            if (resWaitHandle != null && Interlocked.Exchange(ref waiting, 1) == 0)
            {
                // The event is reset on entry, which would hide a response set before this call.
                // The completed task source restores the signal in that case.
                resWaitHandle.Reset();
                if (tcs != null && tcs.Task.IsCompleted)
                    resWaitHandle.Set();
                bool signalled = resWaitHandle.Wait(ms);
                Interlocked.Exchange(ref waiting, 0);
                return signalled;
            }
            return false;
        }

        public async Task<bool> WaitAsync(int ms)
        {
            return await WaitAsync(ms, CancellationToken.None).SuppressContextFlow();
        }

        public async Task<bool> WaitAsync(int ms, CancellationToken token)
        {
            if (IsDisposed)
                return false;

            // This uses the task source, which stays completed, so a response set
            // before the call returns true immediately.
            if (resWaitHandle != null && Interlocked.Exchange(ref waiting, 1) == 0 && tcs != null)
            {
                if (token != CancellationToken.None)
                {
                    var cancellationTCS = new TaskCompletionSource<bool>();
                    // Cancellation completes a private task source, so WhenAny ends early without
                    // throwing. The result still reports only whether the response arrived.
                    using (var reg = token.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), cancellationTCS))
                    {
                        await Task.WhenAny(tcs.Task, Task.Delay(ms), cancellationTCS.Task).SuppressContextFlow();
                        if (!token.IsCancellationRequested)
                        {
                            // The source must be completed before its task is disposed, because
                            // Task.Dispose throws on an unfinished task.
                            cancellationTCS.TrySetResult(false);
                        }
                        cancellationTCS.Task.Dispose();
                    }
                }
                else
                {
                    await Task.WhenAny(tcs.Task, Task.Delay(ms)).SuppressContextFlow();
                }
                waiting = 0;
                return tcs?.Task?.IsCompleted ?? false;
            }
            return false;
        }

        private void Signal()
        {
            tcs?.TrySetResult(true);
            resWaitHandle?.Set();
        }

        public void SetResponse(int referenceSequenceNumber, T resp)
        {
            // A reply meant for another request, for example reference 8 on a handle for 7, is
            // rejected and nothing is signalled.
            if (referenceSequenceNumber != SequenceNumber)
            {
                throw new ArgumentException($"referenceSequenceNumber mismatch. SequenceNumber: {SequenceNumber}, referenceSequenceNumber: {referenceSequenceNumber}");
            }

            this.Response = resp;
            this.Signal();
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
            waiting = 0;
            if (resWaitHandle != null)
            {
                resWaitHandle.Dispose();
                resWaitHandle = null;
            }
            // With the task source gone, later WaitAsync calls return false, and a late
            // SetResponse stores its value without signalling.
            tcs = null;
        }

        public static ResponseWaitHandle<T> Create(int seqNo)
        {
            return new ResponseWaitHandle<T>(seqNo);
        }
    }
}
