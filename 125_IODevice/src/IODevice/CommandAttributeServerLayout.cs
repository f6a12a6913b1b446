/*
 * Abstract attribute whose subclasses produce a DecibelRange through EnablePane.
 */
using System;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All)]
    public abstract class CommandAttributeServerLayout : Attribute
    {
        public abstract DecibelRange EnablePane();
    }
}
