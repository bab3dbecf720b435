/*
 * Declares enums for texture usage, memory pool and pixel format, and a read-only render target
 * that exposes its size, format and backing texture.
 */
using System.Drawing;

namespace Rendering
{
    public enum eTextureUsage
    {
        Static = 0,
        Dynamic = 1,
        Rendertarget = 2
    }

    public enum eTexturePool
    {
        Default = 0,
        Managed = 1,
        SystemMem = 2
    }

    public enum eTextureFormat
    {
        RGB32 = 0,
        RGB24 = 1,
        RGB16 = 2,
        I8 = 3,
        YUV2 = 4,
        UYVY = 5,
    }

    public interface IRendertarget
    {
        Size Size { get; }
        eTextureFormat Format { get; }

        ITexture Texture { get; }
    };
}
