using D3DXMath;

namespace Rendering
{
    /// <summary>
    /// A shader effect that LoadEffect has produced.
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        /// The technique used for drawing.
        /// </summary>
        IEffectTechnique CurrentTechnique { get; set; }

        /// <summary>
        /// The techniques of the effect, by name.
        /// </summary>
        MyCollectionBase<IEffectTechnique> Techniques { get; }

        /// <summary>
        /// The parameters of the effect, by name.
        /// </summary>
        MyCollectionBase<IEffectParameter> Parameters { get; }
    }

    /// <summary>
    /// A named technique of an effect.
    /// </summary>
    public interface IEffectTechnique : IItemBase
    {
    }

    /// <summary>
    /// A named parameter of an effect.
    /// </summary>
    public interface IEffectParameter : IItemBase
    {
        void SetValue(Matrix4 value);
        void SetValue(ITexture value);
        void SetValue(ITexture3D value);
    }

    /// <summary>
    /// How drawn pixels are combined with the pixels already there.
    /// </summary>
    public enum BlendMode
    {
        Normal,
        Copy,
        Additive
    }

    /// <summary>
    /// How textures are resampled when drawn scaled.
    /// </summary>
    public enum FilterMode
    {
        Linear,
        Point
    }

    /// <summary>
    /// Thrown by CreateTexture when the size asked for exceeds what the device supports.
    /// </summary>
    public class MaxTextureSizeException : System.Exception
    {
        public MaxTextureSizeException(string message) : base(message)
        {
        }
    }
}
