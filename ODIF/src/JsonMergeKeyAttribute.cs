/*
 * Carries no data and marks a property or field at most once, as on Setting.name.
 */
using System;

namespace ODIF
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonMergeKeyAttribute : Attribute
    {
        public JsonMergeKeyAttribute()
        {
        }
    }
}
