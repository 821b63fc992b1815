using System;
using Newtonsoft.Json.Serialization;

namespace FlaxClient.Utilities
{
    /// <summary>
    /// Custom serialization attribute that allows to serialize non-public fields and properties (ignoring other serialization flags).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field, Inherited = false)]
    public sealed class SerializeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerializeAttribute"/> class.
        /// </summary>
        public SerializeAttribute()
        {
        }
    }

    /// <summary>
    /// Custom serialization attribute that prevents serialization of field or property (ignoring other serialization flags).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field, Inherited = false)]
    public sealed class NoSerializeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoSerializeAttribute"/> class.
        /// </summary>
        public NoSerializeAttribute()
        {
        }
    }
}
