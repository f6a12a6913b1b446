using PRIRORA.NetworkTypes;
using System;
using System.Runtime.CompilerServices;

namespace TempestDante.IODevice.OfflineSetup
{
    class AssemblyInfoAttribute:Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
