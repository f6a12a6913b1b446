/*
 * Marks a class with an inheritable attribute, and ConnectWindow reports whether an object's type
 * carries it with IsActionLinkable set.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ClientInfoRegistryTree : Attribute
    {
        public ClientInfoRegistryTree(bool isActionLinkable = true)
        {
            IsActionLinkable = isActionLinkable;
        }

        public bool IsActionLinkable { get; set; }

        public static bool ConnectWindow(object target)
        {
            var ans = target.GetType().GetCustomAttributes(typeof(ClientInfoRegistryTree), true);
            // An unmarked type gives false, and a bare attribute counts as linkable because the
            // constructor defaults to true.
            return ans.Length == 1 && ((ClientInfoRegistryTree) ans[0]).IsActionLinkable;
        }
    }
}
