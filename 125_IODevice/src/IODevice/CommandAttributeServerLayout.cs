using System;
using PRIRORA.SolraLor.Parameters;

namespace IODevice
{
    [AttributeUsage(AttributeTargets.All)]
    public abstract class CommandAttributeServerLayout : Attribute
    {
        public abstract DecibelRange EnablePane();
    }
}
