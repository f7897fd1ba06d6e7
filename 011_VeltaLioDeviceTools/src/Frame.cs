/*
 * Holds one image frame's metadata together with its pixels, which live either in a managed byte
 * array or at an external address. The array forms of SetBuffer clear the external address and
 * reuse or replace Buffer. The pointer forms record the address and size and leave Buffer as it
 * was. GetAddressOfBuffer prefers the external address; otherwise it pins Buffer with a GCHandle
 * and returns the pinned address. That pin is freed when Buffer is replaced and on Dispose. Frames
 * are made through Create, which starts them with ForceKeyFrame set.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VeltaLio.Device.Tools
{
	public class Frame : IDisposable
	{
		private GCHandle gcHandle;
		private int bufferSize;
		public bool ForceKeyFrame { get; set; }
		/// <summary>
		/// Non-zero only after a pointer SetBuffer; the array overloads reset it to zero.
		/// </summary>
		private IntPtr bufferAdd = IntPtr.Zero;

		private Frame()
		{
			ForceKeyFrame = true;
		}

		public int Id { get; set; }
		public bool AlreadyEncoded { get; set; }
		public BitmapOrientation BitmapOrientation { get; set; }
		public PixelFormat PixelFormat { get; private set; }
		public int Stride { get; private set; }
		public Size Size { get; private set; }
		public int Width => Size.Width;
		public int Height => Size.Height;
		public byte[] Buffer { get; set; }
		/// <summary>
		/// Counts only the managed array; the external size recorded by a pointer SetBuffer is kept
		/// in bufferSize instead.
		/// </summary>
		public int BufferSize => Buffer?.Length ?? 0;
		public bool IsEmpty => Buffer == null;

		public IntPtr GetAddressOfBuffer()
		{
			if (GetAddressOfBuffer(out var addr))
			{
				return addr;
			}
			return IntPtr.Zero;
		}

		public bool GetAddressOfBuffer(out IntPtr addr)
		{
			if (bufferAdd != IntPtr.Zero)
			{
				addr = bufferAdd;
				return true;
			}
			else
			{
				addr = IntPtr.Zero;
				if (Buffer == null)
				{
					return false;
				}
			}
			// Re-pins when Buffer was replaced since the last pin, so the returned address points
			// at the current array.
			if (gcHandle.IsAllocated && !ReferenceEquals(gcHandle.Target, Buffer))
			{
				gcHandle.Free();
			}
			if (!gcHandle.IsAllocated)
			{
				gcHandle = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
			}
			addr = gcHandle.AddrOfPinnedObject();
			return true;
		}

		public void SetBuffer(int id, PixelFormat pixelFormat, Size size)
		{
			// Assumes four bytes per pixel: a 100x50 size gives stride 400 and a 20000-byte
			// buffer.
			SetBuffer(id, pixelFormat, size, size.Width * 4);
		}

		private void SetBuffer(int id, PixelFormat pixelFormat, Size size, int stride)
		{
			bufferAdd = IntPtr.Zero;
			bufferSize = 0;
			Id = id;
			PixelFormat = pixelFormat;
			Stride = stride;
			Size = size;
			var requiredBufferSize = size.Height * stride;
			// Keeps the existing array, old contents included, when its size already matches; a
			// replacement array starts zeroed.
			if (BufferSize != requiredBufferSize)
			{
				if (gcHandle.IsAllocated)
				{
					gcHandle.Free();
				}

				Buffer = new byte[requiredBufferSize];
			}
		}

		public void SetBuffer(int id, PixelFormat pixelFormat, Size size, byte[] buffer)
		{
			SetBuffer(id, pixelFormat, size, size.Width * 4, buffer);
		}

		public void SetBuffer(int id, PixelFormat pixelFormat, Size size, int stride, byte[] buffer)
		{
			bufferAdd = IntPtr.Zero;
			bufferSize = 0;
			Id = id;
			PixelFormat = pixelFormat;
			Stride = stride;
			Size = size;
			var receivedBufferSize = buffer?.Length;

			// On a length mismatch, including null against a non-empty Buffer, the caller's array
			// is adopted by reference. On a length match, its bytes are copied into the existing
			// array, so any pin stays valid.
			if (BufferSize != receivedBufferSize)
			{
				if (gcHandle.IsAllocated)
				{
					gcHandle.Free();
				}
				Buffer = buffer;
			}
			else if (buffer != null && buffer.Length > 0)
			{
				System.Buffer.BlockCopy(buffer, 0, Buffer, 0, BufferSize);
			}
		}

		public void SetBuffer(int id, PixelFormat pixelFormat, Size size, int stride, IntPtr bufferAdd, bool copyToBuffer = false)
		{
			// The size defaults to stride times height; for example, stride 400 and height 50 give
			// 20000 bytes.
			SetBuffer(id, pixelFormat, size, stride, bufferAdd, stride * size.Height, copyToBuffer);
		}

		public void SetBuffer(int id, PixelFormat pixelFormat, Size size, int stride, IntPtr bufferAdd, int bufferSize, bool copyToBuffer = false)
		{
			this.bufferAdd = bufferAdd;
			this.bufferSize = bufferSize;
			Id = id;
			PixelFormat = pixelFormat;
			Stride = stride;
			Size = size;
			if (copyToBuffer)
			{
				// Copies into the existing Buffer without resizing it, so Buffer must already hold
				// at least bufferSize bytes.
				Marshal.Copy(bufferAdd, Buffer, 0, bufferSize);
			}
		}

		public byte[] GetBufferCopy()
		{
			// The external address takes precedence over Buffer, matching GetAddressOfBuffer; null
			// is returned only when neither holds data.
			if (bufferAdd != IntPtr.Zero)
			{
				var buffer = new byte[bufferSize];
				Marshal.Copy(bufferAdd, buffer, 0, bufferSize);
				return buffer;
			}
			else if ((Buffer?.Length ?? 0) == 0)
			{
				return null;
			}

			var bufferCopy = new byte[Buffer.Length];
			System.Buffer.BlockCopy(Buffer, 0, bufferCopy, 0, Buffer.Length);
			return bufferCopy;
		}

		public bool IsDisposed { get; private set; }
		public int EncodedSize { get; set; }

		/// <summary>
		/// Frees the pin and drops Buffer; the external address is left untouched. Repeat calls
		/// return at once.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}
			if (gcHandle.IsAllocated)
			{
				gcHandle.Free();
			}
			Buffer = null;
			IsDisposed = true;
		}
		public static Frame Create()
		{
			return new Frame();
		}

	}

	public class Segment
	{
		public Rectangle Bounds { get; set; }
		public ImageEncoding Encoding { get; set; }
		public byte[] EncodedBuffer { get; set; }
	}
}
