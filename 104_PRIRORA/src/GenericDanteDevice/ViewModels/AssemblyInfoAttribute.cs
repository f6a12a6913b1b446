/*
 * Declares an attribute whose constructor accepts one string and keeps nothing.
 */
using System;

namespace GenericDanteDevice.ViewModels
{
    class AssemblyInfoAttribute:Attribute
    {
        public AssemblyInfoAttribute(string str)
            {
            }
        }
    }
