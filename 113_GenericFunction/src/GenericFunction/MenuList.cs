/*
 * Attaches one string to a class, and EnablePane reads it from an object's runtime type, inherited
 * attributes included.
 */
using System;
using PRIRORA.NetworkTypes;


namespace PRIRORA.GenericFunctionLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MenuList : Attribute
    {
        public MenuList(string imagePrefix)
        {
            Storage = imagePrefix;
        }

        public string Storage { get; set; }

        /// <summary>
        /// Returns the specified <see cref="MenuList"/> attribute string.
        /// </summary>
        public static string EnablePane(object assigner, string valMember)
        {
            Object[] objAttrs = assigner.GetType().GetCustomAttributes(typeof(MenuList), true);
            // When no MenuList is found, the caller's valMember is returned unchanged as the
            // fallback.
            if (objAttrs.Length != 1)
                return valMember;
            return ((MenuList)objAttrs[0]).Storage;
        }
    }
}
