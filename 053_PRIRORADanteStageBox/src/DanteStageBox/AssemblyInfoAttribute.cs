/*
 * Attribute that accepts a string in its constructor and keeps nothing from it.
 */
using System;
namespace PRIRORA.DanteStageBox
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
