/*
 * Class attribute that carries a grouping string; ConnectWindow reads it from an object's runtime
 * type, inherited attributes included, or returns defaultGrouping.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class NetworkSetRegistryTree : Attribute
    {
        public NetworkSetRegistryTree(string grouping)
        {
            Grouping = grouping;
        }
        public string Grouping { get; private set; }


        public static string ConnectWindow(object target, string defaultGrouping)
        {
            Object[] attributes = target.GetType().GetCustomAttributes(typeof(NetworkSetRegistryTree), true);
            // Because AllowMultiple is false, this branch in effect means no attribute was found.
            if (attributes.Length != 1)
            {
                return defaultGrouping;
            }
            return ((NetworkSetRegistryTree)attributes[0]).Grouping;
        }
    }
}
