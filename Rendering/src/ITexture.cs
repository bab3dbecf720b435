using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Rendering
{
    /// <summary>
    /// The values are used by CreateTexture(width, height, flags). They are numbered differently
    /// from eTextureUsage, with Rendertarget at zero and Static at two, so they must not be cast
    /// from one enum to the other.
    /// </summary>
    public enum eTextureFlags
    {
        /// <summary>
        /// Zero is the default value of this enum, so an uninitialised field selects Rendertarget.
        /// </summary>
        Rendertarget = 0,
        Dynamic = 1,
        Static = 2,
        /// <summary>
        /// A texture whose content is replaced for every frame.
        /// </summary>
        Update = 3
    }

    /// <summary>
    /// Represents a 2D texture.
    /// </summary>
    public interface ITexture
    {
        /// <summary>
        /// Resizes and updates the content of the texture to new content.
        /// </summary>
        /// <param name="ptr">Pointer to raw data.</param>
        /// <param name="size">Size of new texture.</param>
        /// <param name="stride">Number of bytes per aligned line in rows.</param>
        void UpdateContent(IntPtr ptr, Size size, int stride);

        /// <summary>
        /// Resizes and updates the content and dimensions of the texture to the size of the supplied image and content.
        /// </summary>
        /// <param name="image"></param>
        void UpdateContent(Bitmap image);

        /// <summary>
        /// Free all resources used by texture.
        /// </summary>
        void Free();

        /// <summary>
        /// Dimensions of texture.
        /// </summary>
        Size Size { get; }

        /// <summary>
        /// Texture mid point handle.
        /// </summary>
        PointF Handle { get; set; }

        /// <summary>
        /// Toggle usage of automatic middle handle.
        /// </summary>
        bool AutoMidHandle { [param: MarshalAs(UnmanagedType.U1)] set; }
    }

    /// <summary>
    /// Represents a 3D texture.
    /// </summary>
    public interface ITexture3D
    {
        /// <summary>
        /// Resizes and updates the content of the texture to new content.
        /// </summary>
        /// <param name="ptr">Pointer to raw data.</param>
        void UpdateContent(IntPtr ptr);

        /// <summary>
        /// Free all resources used by texture.
        /// </summary>
        void Free();

        /// <summary>
        /// Dimensions of texture.
        /// </summary>
        Size Size { get; }

        /// <summary>
        /// Depth of texture.
        /// </summary>
        int Depth { get; }
    }
}
