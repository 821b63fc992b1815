using System;
using System.Globalization;
using System.Xml;

namespace FlaxClient.Utilities
{
    /// <summary>
    /// Represents a three-dimensional Cartesian coordinate system with single-precision floating-points.
    /// </summary>
    public struct Vector3
    {
        /// <summary>
        /// Default comparison epsilon.
        /// </summary>
        public const float ZeroTolerance = 1e-6f;

        /// <summary>
        /// Gets or sets the X-component of the vector.
        /// </summary>
        public float X;

        /// <summary>
        /// Gets or sets the Y-component of the vector.
        /// </summary>
        public float Y;

        /// <summary>
        /// Gets or sets the Z-component of the vector.
        /// </summary>
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Each component is checked against ZeroTolerance on its own, so (1e-7, 0, -5e-7) counts
        /// as zero while (2e-6, 0, 0) does not.
        /// </summary>
        public bool IsZero => Math.Abs(X) < ZeroTolerance && Math.Abs(Y) < ZeroTolerance && Math.Abs(Z) < ZeroTolerance;

        /// <summary>
        /// Converts the XML node to Vector3.
        /// </summary>
        /// <param name="node">XML Node.</param>
        /// <param name="result">Vector3.</param>
        /// <returns>True if succeeded, otherwise false.</returns>
        public static bool TryParse(XmlElement node, out Vector3 result)
        {
            // Only child elements named X, Y and Z are read. A missing one leaves that component
            // at 0 and still returns true; an unparsable one returns false with any earlier
            // components already set in result.
            var x = node["X"];
            var y = node["Y"];
            var z = node["Z"];

            result = new Vector3();
            if (x != null)
            {
                // Commas become dots and the invariant culture is used, so "1,5" and "1.5" both
                // give 1.5 whatever the system locale.
                if (float.TryParse(x.InnerText.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                    result.X = value;
                else
                    return false;
            }
            if (y != null)
            {
                if (float.TryParse(y.InnerText.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                    result.Y = value;
                else
                    return false;
            }
            if (z != null)
            {
                if (float.TryParse(z.InnerText.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                    result.Z = value;
                else
                    return false;
            }
            return true;
        }
    }
}
