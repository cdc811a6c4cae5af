using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ODIF
{
    /// <summary>
    /// Skips serializing chosen properties per type. Ignore is applied as contracts are built, so
    /// register ignores before first use.
    /// </summary>
    public class IgnorableSerializerContractResolver : DefaultContractResolver
    {
        protected readonly Dictionary<Type, HashSet<string>> Ignores;

        public IgnorableSerializerContractResolver()
        {
            this.Ignores = new Dictionary<Type, HashSet<string>>();
        }

        /// <summary>
        /// Explicitly ignore the given property(s) for the given type
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="propertyName">One or more properties to ignore.  Leave empty to ignore the type entirely.</param>
        public void Ignore(Type type, params string[] propertyName)
        {
            // start bucket if DNE
            if (!this.Ignores.ContainsKey(type)) this.Ignores[type] = new HashSet<string>();

            // With no names the set stays empty, which means the whole type is ignored. Adding a
            // name later narrows it to that property.
            foreach (var prop in propertyName)
                this.Ignores[type].Add(prop);
        }

        /// <summary>
        /// Is the given property for the given type ignored?
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="propertyName">Property</param>
        /// <returns>True if serializing is disabled, false otherwise</returns>
        public bool IsIgnored(Type type, string propertyName)
        {
            if (!this.Ignores.ContainsKey(type)) return false;

            // if no properties provided, ignore the type entirely
            if (this.Ignores[type].Count == 0) return true;

            return this.Ignores[type].Contains(propertyName);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // Checks only the declaring type and its direct base, not deeper ancestors, and
            // matches on the JSON property name.
            if (IsIgnored(prop.DeclaringType, prop.PropertyName) || IsIgnored(prop.DeclaringType.BaseType, prop.PropertyName))
                prop.ShouldSerialize = instance => { return false; };

            return prop;
        }
    }
}
