/*
 * Declares two assembly-level attributes, one holding a URL string and one an integer ID. Each
 * parameterless constructor passes an empty string or zero to the other constructor, and the value
 * is kept in a private field.
 */
using System;

namespace ODIF
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyURL : Attribute
    {
        private String _AssemblyURL;

        public AssemblyURL() : this(String.Empty)
        {
            
        }

        public AssemblyURL(String url)
        {
            _AssemblyURL = url;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyID : Attribute
    {
        private Int32 _AssemblyID;

        public AssemblyID() : this(0)
        {
            
        }

        public AssemblyID(Int32 id)
        {
            _AssemblyID = id;
        }
    }
}
