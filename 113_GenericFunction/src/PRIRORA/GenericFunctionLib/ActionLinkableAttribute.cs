/*
 * Class-level attribute that marks a type as action linkable or not. Check reads it from an
 * object's runtime type, including inherited attributes. It returns true only when exactly one
 * attribute is found and IsActionLinkable is set.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ActionLinkableAttribute : Attribute
    {
        public ActionLinkableAttribute(bool isActionLinkable = true)
        {
            IsActionLinkable = isActionLinkable;
        }

        public bool IsActionLinkable { get; }
        
        public static bool Check(object itemToCheckForLinkable) {

            var attributes = itemToCheckForLinkable.GetType().GetCustomAttributes(typeof(ActionLinkableAttribute), inherit: true);
                
            return attributes.Length == 1 && ((ActionLinkableAttribute)attributes[0]).IsActionLinkable;
        }
    }
}
