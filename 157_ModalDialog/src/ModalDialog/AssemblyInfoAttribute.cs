/*
 * Defines an attribute whose constructor takes one string and stores nothing.
 */
using System;
using Options;

namespace PRIRORA.ModalDialogLib
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
