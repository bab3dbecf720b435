// Stands in for The Imaging Source camera SDK (TIS.Imaging): frames, frame types, video formats,
// frame filters and the frame sink, as ICScanner uses them.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TIS.Imaging
{
    /// <summary>
    /// Size and pixel layout of a frame; every format of the stand-in camera is RGB32 (B, G, R, X).
    /// </summary>
    public class FrameType
    {
        public FrameType(string subtype, int width, int height)
        {
            Subtype = subtype;
            Width = width;
            Height = height;
        }

        public string Subtype { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>
    /// One frame in memory, four bytes per pixel, rows Width * 4 bytes apart.
    /// </summary>
    public unsafe interface IFrame
    {
        byte* Ptr { get; }
        FrameType FrameType { get; }
    }

    /// <summary>
    /// A frame in unmanaged memory, owned by the camera's live thread.
    /// </summary>
    internal unsafe class FrameBuffer : IFrame, IDisposable
    {
        private IntPtr _memory;

        public FrameBuffer(FrameType type)
        {
            FrameType = type;
            _memory = Marshal.AllocHGlobal(type.Width * type.Height * 4);
        }

        public byte* Ptr { get { return (byte*)_memory; } }
        public FrameType FrameType { get; private set; }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_memory);
            _memory = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A filter the device runs on every frame before the sink gets it; Transform fills dest from
    /// src (both of the same frame type).
    /// </summary>
    public abstract class FrameFilter
    {
        public abstract void Transform(IFrame src, IFrame dest);
    }

    /// <summary>
    /// Hands every frame of live video to FrameReady, on the camera's live thread; the frame is
    /// only valid during the call.
    /// </summary>
    public class FrameHandlerSink : IDisposable
    {
        public event EventHandler<FrameReadyEventArgs> FrameReady;

        internal void Deliver(IFrame frame)
        {
            EventHandler<FrameReadyEventArgs> handler = FrameReady;
            if (handler != null)
            {
                handler(this, new FrameReadyEventArgs(frame));
            }
        }

        public void Dispose()
        {
            FrameReady = null;
        }
    }

    public class FrameReadyEventArgs : EventArgs
    {
        public FrameReadyEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; private set; }
    }

    /// <summary>
    /// A video format the device offers, with the frame rates it can run at.
    /// </summary>
    public class VideoFormat
    {
        internal VideoFormat(string subtype, int width, int height, int binning, float[] frameRates)
        {
            FrameType = new FrameType(subtype, width, height);
            Binning = binning;
            FrameRates = frameRates;
            Name = string.Format("{0} ({1}x{2}){3}", subtype, width, height, binning > 1 ? " [Binning " + binning + "x]" : "");
        }

        public string Name { get; private set; }
        public int Width { get { return FrameType.Width; } }
        public int Height { get { return FrameType.Height; } }
        public FrameType FrameType { get; private set; }
        internal int Binning { get; private set; }
        internal float[] FrameRates { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A family of video formats of one subtype and binning factor, up to MaxSize.
    /// </summary>
    public class VideoFormatDesc
    {
        internal VideoFormatDesc(string subtype, int binning, Size maxSize)
        {
            Subtype = subtype;
            BinningFactor = binning;
            MaxSize = maxSize;
        }

        public string Subtype { get; private set; }
        public int BinningFactor { get; private set; }
        public Size MaxSize { get; private set; }

        /// <summary>
        /// Gives the name of this family's format of the given size.
        /// </summary>
        public string CreateVideoFormat(Size size)
        {
            return new VideoFormat(Subtype, size.Width, size.Height, BinningFactor, new float[0]).Name;
        }
    }
}
