/*
 * Declares an internal attribute whose constructor accepts one string and keeps none of it.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Runtime.CompilerServices;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup
{
    class AssemblyInfoAttribute:Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
