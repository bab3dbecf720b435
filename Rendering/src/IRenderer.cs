using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using D3DXMath;

namespace Rendering
{
    public interface IRenderer : IDisposable
    {
        /// <summary>
        /// Initializes the renderer using the specified window handle for rendering.
        /// </summary>
        /// <param name="window">Window handle for rendering.</param>
        void Init(IntPtr window);

        /// <summary>
        /// Notifies the renderer of the new client dimension of the rendering window.
        /// </summary>
        /// <param name="size">New client dimensions.</param>
        void NotifyResize(Size size);

        /// <summary>
        /// Loads a new font with specified style and dimensions.
        /// </summary>
        /// <param name="fontfamily">Font family to be used.</param>
        /// <param name="size">Index size of font.</param>
        /// <param name="style">Font style to be used.</param>
        /// <returns></returns>
        IFont LoadFont(string fontfamily, float size, FontStyle style);

        /// <summary>
        /// Create a new texture from file.
        /// </summary>
        /// <param name="filename">File name of image file.</param>
        /// <param name="automidhandle">Determines if the middle of the texture is used as pivot.</param>
        /// <returns>The new texture</returns>
        ITexture LoadTexture(string filename, [MarshalAs(UnmanagedType.U1)] bool automidhandle);

        /// <summary>
        /// Create a new texture from file.
        /// </summary>
        /// <param name="type">Type of the texture loaded.</param>
        /// <param name="filename">File name of image file.</param>
        /// <param name="automidhandle">Determines if the middle of the texture is used as pivot.</param>
        /// <returns>The new texture</returns>
        ITexture LoadTexture(Type type, string filename, [MarshalAs(UnmanagedType.U1)] bool automidhandle);

        /// <summary>
        /// Create a new empty texture to be used as rendertarget.
        /// </summary>
        /// <param name="width">Desired width of texture.</param>
        /// <param name="height">Desired height of texture.</param>
        /// <param name="flags">Behaviour flags for texture.</param>
        /// <returns>New texture.</returns>
        ITexture CreateTexture(int width, int height, eTextureFlags flags);

        /// <summary>
        /// Create a new empty texture to be used as rendertarget.
        /// </summary>
        /// <param name="width">Desired width of texture.</param>
        /// <param name="height">Desired height of texture.</param>
        /// <param name="automidhandle">Determines if the middle of the texture is used as pivot.</param>
        /// <returns>New texture.</returns>
        ITexture CreateTexture(int width, int height,
                               [MarshalAs(UnmanagedType.U1)] bool automidhandle);

        /// <summary>
        /// Create a new texture from a bitmap image.
        /// </summary>
        /// <param name="bmp">Bitmap image to initialize texture with.</param>
        /// <param name="automidhandle">Determines if the middle of the texture is used as pivot.</param>
        /// <returns>Texture initialized with bitmap.</returns>
        ITexture CreateTexture(Bitmap bmp, [MarshalAs(UnmanagedType.U1)] bool automidhandle);

        /// <summary>
        /// Create a new 3D texture.
        /// </summary>
        /// <param name="width">Dimension of texture in pixel.</param>
        /// <param name="height">Dimension of texture in pixel.</param>
        /// <param name="depth">Dimension of texture in pixel.</param>
        /// <returns>Texture object.</returns>
        ITexture3D CreateTexture3D(int width, int height, int depth);

        /// <summary>
        /// Load an effect from file.
        /// </summary>
        /// <param name="filename">File name as source.</param>
        /// <returns>Effect object.</returns>
        IEffect LoadEffect(string filename);

        /// <summary>
        /// Set current active effect.
        /// </summary>
        IEffect Effect { get; set; }

        /// <summary>
        /// Draw a rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to draw.</param>
        void DrawRectangle(RectangleF rect);

        /// <summary>
        /// Draw a filled rectangle.
        /// </summary>
        /// <param name="x">Position of rectangle.</param>
        /// <param name="y">Position of rectangle.</param>
        /// <param name="width">Width of rectangle.</param>
        /// <param name="height">Height of rectangle.</param>
        void DrawFilledRectangle(float x, float y, float width, float height);

        /// <summary>
        /// Draw a filled line.
        /// </summary>
        /// <param name="p1">Start point of line.</param>
        /// <param name="p2">End point of line.</param>
        void DrawLine(PointF p1, PointF p2);

        /// <summary>
        /// Draw a filled line.
        /// </summary>
        /// <param name="x0">Start position x-component of line to draw.</param>
        /// <param name="y0">Start position y-component of line to draw.</param>
        /// <param name="x1">End position x-component of line to draw.</param>
        /// <param name="y1">End position y-component of line to draw.</param>
        void DrawLine(float x0, float y0, float x1, float y1);

        /// <summary>
        /// Draws an oval.
        /// </summary>
        /// <param name="x">x position of the oval</param>
        /// <param name="y">y position of the oval</param>
        /// <param name="width">x width of the oval</param>
        /// <param name="height">y height of the oval</param>
        void DrawOval(float x, float y, float width, float height);

        /// <summary>
        /// Draw a textured triangle or quad.
        /// </summary>
        /// <param name="tex">Texture to draw.</param>
        /// <param name="x">Position of texture.</param>
        /// <param name="y">Position of texture.</param>
        /// <param name="rotation">Rotation of texture.</param>
        /// <param name="sx">Scaling of texture.</param>
        /// <param name="sy">Scaling of texture.</param>
        /// <param name="coords">Null for triangle an an array of exactly 4 coordinates for a quad/</param>
        void DrawTexture(ITexture tex, float x, float y, float rotation,
                         float sx, float sy, PointF[] coords);

        /// <summary>
        /// Draw a texture with specified width and height.
        /// </summary>
        /// <param name="tex">Texture to draw.</param>
        /// <param name="x">Position of texture.</param>
        /// <param name="y">Position of texture.</param>
        /// <param name="width">Width of drawn texture image.</param>
        /// <param name="height">Height of drawn texture image.</param>
        void DrawTexture(ITexture tex, float x, float y, float width, float height);

        /// <summary>
        /// Draw a textured quad.
        /// </summary>
        /// <param name="tex">Texture to draw.</param>
        /// <param name="x">Position of texture.</param>
        /// <param name="y">Position of texture.</param>
        /// <param name="rotation">Rotation of texture.</param>
        /// <param name="sx">Scaling of texture.</param>
        /// <param name="sy">Scaling of texture.</param>
        void DrawTexture(ITexture tex, float x, float y, float rotation,
                         float sx, float sy);

        /// <summary>
        /// Draw a textured quad.
        /// </summary>
        /// <param name="tex">Texture to draw.</param>
        /// <param name="x">Position of texture.</param>
        /// <param name="y">Position of texture.</param>
        void DrawTexture(ITexture tex, float x, float y);

        /// <summary>
        /// Draw a text.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="x">Position of text.</param>
        /// <param name="y">Position of text.</param>
        /// <param name="font">Font to use.</param>
        void DrawText(string text, float x, float y, IFont font);

        /// <summary>
        /// Measure a string in a specified font.
        /// </summary>
        /// <param name="text">Text to measure.</param>
        /// <param name="font">Font used to measure.</param>
        /// <returns></returns>
        SizeF MeasureString(string text, IFont font);

        /// <summary>
        /// Flip the backbuffer to the displayed front.
        /// Called once per frame.
        /// </summary>
        void Flip(PaintEventArgs pe);

        /// <summary>
        /// Clear the screen.
        /// </summary>
        void Cls();

        /// <summary>
        /// Reset the render device that all managed resources are reloaded and lost.
        /// </summary>
        /// <returns>Returns if successful.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool Reset();

        /// <summary>
        /// Draw an extended textureed quad.
        /// </summary>
        /// <param name="tex">Texture to draw.</param>
        /// <param name="x">Position of texture.</param>
        /// <param name="y">Position of texture.</param>
        /// <param name="width">Dimension of drawn texture.</param>
        /// <param name="height">Dimension of drawn texture.</param>
        /// <param name="coords">Defines the 4 corners of the quad.</param>
        void DrawTextureExt(ITexture tex, float x, float y,
                            float width, float height, PointF[] coords);

        /// <summary>
        /// Read a rectangle from back buffer into a bitmap.
        /// </summary>
        /// <param name="x">Position of backbuffer.</param>
        /// <param name="y">Position of backbufffer.</param>
        /// <param name="width">Dimension of backbuffer.</param>
        /// <param name="height">Dimension of backbuffer.</param>
        /// <returns>Returns the read bitmap.</returns>
        Bitmap BackBufferBitmap(int x, int y, int width, int height);

        /// <summary>
        /// Color used for clearing the screen.
        /// </summary>
        Color ClearColor { get; set; }

        /// <summary>
        /// Current active color of the renderer.
        /// </summary>
        Color Color { get; set; }

        /// <summary>
        /// Current line width of drawing lines.
        /// </summary>
        float LineWidth { get; set; }

        /// <summary>
        /// Check if renderer is in a valid state.
        /// </summary>
        bool DeviceValid { [return: MarshalAs(UnmanagedType.U1)] get; }

        /// <summary>
        /// Current scaling of drawing.
        /// </summary>
        SizeF Scaling { get; set; }

        /// <summary>
        /// Current rotation of drawing.
        /// </summary>
        float Rotation { get; set; }

        /// <summary>
        /// Current blending mode for drawing.
        /// </summary>
        BlendMode Blending { get; set; }

        /// <summary>
        /// Scaling mode used for resampling textures.
        /// </summary>
        FilterMode Filter { get; set; }

        /// <summary>
        /// Alpha transparency of drawing.
        /// </summary>
        float Alpha { get; set; }

        /// <summary>
        /// Origin of drawing.
        /// </summary>
        PointF Origin { get; set; }

        /// <summary>
        /// Handle of drawing.
        /// </summary>
        PointF Handle { get; set; }

        /// <summary>
        /// Get world view projection matrix.
        /// </summary>
        Matrix4 WorldViewProjection { get; }

        /// <summary>
        /// Get world matrix.
        /// </summary>
        Matrix4 WorldMatrix { get; }

        /// <summary>
        /// Get view matrix.
        /// </summary>
        Matrix4 ViewMatrix { get; }

        /// <summary>
        /// Get projection matrix.
        /// </summary>
        Matrix4 ProjectionMatrix { get; }
    }
}
