/*
 * A custom attribute whose constructor takes one string and discards it.
 */
using System;

namespace LiveMeterDataManager
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute( string str )
        {
        }
    }
}
