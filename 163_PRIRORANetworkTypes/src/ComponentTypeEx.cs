/*
 * Shortens a ComponentType name by deleting every lowercase ASCII letter, so for example UnSet
 * becomes US.
 */
using System;
using System.Text.RegularExpressions;

namespace PRIRORA.NetworkTypes
{
    public static class ComponentTypeEx
    {
        public static string ShortEnumName(this ComponentType location)
        {
            return Regex.Replace(location.ToString(), "[a-z]", String.Empty);
        }
    }
}
