using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TIS.Imaging;

namespace ICScanner
{
    /// <summary>
    /// The one device frame filter of a scanner: runs every enabled IFilter in the order added on
    /// each frame, each on the result of the one before. A filter whose call fails leaves the frame
    /// as it was, so frames still arrive.
    /// </summary>
    public class FrameFilterContainer : FrameFilter
    {
        private readonly List<IFilter> _filters = new List<IFilter>();
        private IntPtr _input = IntPtr.Zero;
        private int _inputSize;

        public void AddFilter(IFilter filter)
        {
            lock (_filters)
            {
                _filters.Add(filter);
            }
        }

        /// <summary>
        /// Drops every filter, for a control whose properties are built again.
        /// </summary>
        public void ClearFilters()
        {
            lock (_filters)
            {
                _filters.Clear();
            }
        }

        public override unsafe void Transform(IFrame src, IFrame dest)
        {
            int size = src.FrameType.Width * src.FrameType.Height * 4;
            Buffer.MemoryCopy(src.Ptr, dest.Ptr, size, size);
            lock (_filters)
            {
                foreach (IFilter filter in _filters)
                {
                    if (!filter.Enabled)
                    {
                        continue;
                    }
                    if (_inputSize != size)
                    {
                        Marshal.FreeHGlobal(_input);
                        _input = Marshal.AllocHGlobal(size);
                        _inputSize = size;
                    }
                    InputFrame input = new InputFrame((byte*)_input, dest.FrameType);
                    Buffer.MemoryCopy(dest.Ptr, input.Ptr, size, size);
                    try
                    {
                        filter.Transform(input, dest);
                    }
                    catch (Exception)
                    {
                        Buffer.MemoryCopy(input.Ptr, dest.Ptr, size, size);
                    }
                }
            }
        }

        /// <summary>
        /// The copy of the frame so far that the next filter reads.
        /// </summary>
        private unsafe class InputFrame : IFrame
        {
            public InputFrame(byte* ptr, FrameType type)
            {
                Ptr = ptr;
                FrameType = type;
            }

            public byte* Ptr { get; private set; }
            public FrameType FrameType { get; private set; }
        }
    }
}
