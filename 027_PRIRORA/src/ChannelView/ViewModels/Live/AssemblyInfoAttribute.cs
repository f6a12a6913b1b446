/*
 * Declares an attribute whose constructor takes one string and discards it.
 */
using System;

namespace ChannelView.ViewModels.Live
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }

}
