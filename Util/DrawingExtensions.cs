namespace System.Drawing
{
    /// <summary>
    /// Conversions between the System.Drawing point, size and rectangle types.
    /// </summary>
    public static class DrawingExtensions
    {
        public static PointF ToPointF(this Point p)
        {
            return new PointF(p.X, p.Y);
        }

        public static Point Round(this PointF p)
        {
            return Point.Round(p);
        }

        public static Size ToSize(this Point p)
        {
            return new Size(p.X, p.Y);
        }

        /// <summary>
        /// The same area with non-negative width and height.
        /// </summary>
        public static RectangleF Normalize(this RectangleF r)
        {
            return RectangleF.FromLTRB(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom), Math.Max(r.Left, r.Right), Math.Max(r.Top, r.Bottom));
        }
    }
}
