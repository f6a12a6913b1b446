/*
 * Class attribute that marks a type as linkable. EnablePane returns true only when the target's
 * type, or an inherited base, carries exactly one LineToken whose IsActionLinkable is true.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class LineToken : Attribute
    {
        public LineToken(bool isActionLinkable = true)
        {
            IsActionLinkable = isActionLinkable;
        }

        public bool IsActionLinkable { get; set; }

        public static bool EnablePane(object target)
        {
            var myAttributes = target.GetType().GetCustomAttributes(typeof(LineToken), true);
            return myAttributes.Length == 1 && ((LineToken)myAttributes[0]).IsActionLinkable;
        }
    }
}
