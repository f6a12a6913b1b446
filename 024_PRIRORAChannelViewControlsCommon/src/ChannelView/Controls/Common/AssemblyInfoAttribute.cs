/*
 * Declares an attribute whose constructor accepts a string and ignores it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ChannelView.Controls.Common
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
