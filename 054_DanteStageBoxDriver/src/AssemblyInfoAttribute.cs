/*
 * A custom attribute whose constructor takes one string and keeps nothing from it.
 */
using System;

namespace PRIRORA.DanteStageBox.Driver
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
