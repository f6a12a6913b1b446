using System;

namespace UIConfig
{
    class AssemblyInfoAttribute : Attribute
           {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
