/*
 * Sine and cosine of whole-degree angles: each converts degrees to radians, calls Math, and
 * narrows the double result to float.
 */
using System;

namespace Util
{
    /// <summary>
    /// Trigonometry in whole degrees.
    /// </summary>
    public static class Math2
    {
        public static float Sin(int degrees)
        {
            // Degrees times π/180 gives radians, so 90 becomes π/2 and Sin(90) returns 1.
            return (float)Math.Sin(degrees * Math.PI / 180.0);
        }

        public static float Cos(int degrees)
        {
            return (float)Math.Cos(degrees * Math.PI / 180.0);
        }
    }
}
