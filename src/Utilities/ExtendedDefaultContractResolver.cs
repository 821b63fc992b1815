/*
 * A Json.NET contract resolver that builds the member list itself. It takes every instance field
 * and every readable, writable, non-indexed instance property, public or not. Non-public members
 * are kept only if marked with [Serialize]. Any member marked [NonSerialized] or [NoSerialize] is
 * dropped, even if it also has [Serialize]. Every member kept is forced to be both readable and
 * writable. Fields are listed before properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FlaxClient.Utilities
{
    internal class ExtendedDefaultContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Matching uses exact attribute types, so attributes derived from these aren't treated as
        /// ignore markers.
        /// </summary>
        readonly Type[] AttributesIgnoreList = new Type[]
        {
            typeof(NonSerializedAttribute),
            typeof(NoSerializeAttribute),
        };

        /// <inheritdoc />
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Without DeclaredOnly, inherited public members are returned, but private members of
            // base classes aren't.
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // The capacity is an upper bound; members that get skipped leave it unused.
            var list = new List<JsonProperty>(fields.Length + properties.Length);

            for (var i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                var attributes = field.GetCustomAttributes();
                // This also skips the private backing fields of auto-properties, since they carry
                // no [Serialize] attribute.
                if (!field.IsPublic)
                {
                    // Ignore non-public fields unless there is Serialize attribute used
                    var hasCustomAttributes = attributes.Any(x => x is SerializeAttribute);
                    if (!hasCustomAttributes)
                        continue;
                }
                var attributesIgnore = false;
                foreach (var attribute in attributes)
                {
                    if (AttributesIgnoreList.Contains(attribute.GetType()))
                    {
                        attributesIgnore = true;
                        break;
                    }
                }
                if (attributesIgnore)
                    continue;

                var property = CreateProperty(field, memberSerialization);
                // Forcing both flags lets private members marked [Serialize] be written to JSON
                // and read back.
                property.Writable = true;
                property.Readable = true;

                list.Add(property);
            }

            for (var i = 0; i < properties.Length; i++)
            {
                var property = properties[i];
                // A get-only property, or an indexer, is never included, even when marked
                // [Serialize].
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length != 0)
                    continue;
                var attributes = property.GetCustomAttributes();
                // A property with a public getter and a private setter counts as non-public, so it
                // needs [Serialize] to be included.
                if (!property.GetMethod.IsPublic || !property.SetMethod.IsPublic)
                {
                    // Ignore non-public properties unless there is Serialize attribute used
                    var hasCustomAttributes = attributes.Any(x => x is SerializeAttribute);
                    if (!hasCustomAttributes)
                        continue;
                }
                var attributesIgnore = false;
                foreach (var attribute in attributes)
                {
                    if (AttributesIgnoreList.Contains(attribute.GetType()))
                    {
                        attributesIgnore = true;
                        break;
                    }
                }
                if (attributesIgnore)
                    continue;

                var jsonProperty = CreateProperty(property, memberSerialization);
                jsonProperty.Writable = true;
                jsonProperty.Readable = true;

                list.Add(jsonProperty);
            }

            return list;
        }
    }
}
