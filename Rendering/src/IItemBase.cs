/*
 * Declares read-only contracts for a font's style, height and family, and for a named item.
 */
namespace Rendering
{
    public interface IFont
    {
        System.Drawing.FontStyle Style { get; }
        int Height { get; }
        string FontFamily { get; }
    }

    public interface IItemBase
    {
        string Name { get; }
    }
}
