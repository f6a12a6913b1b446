/*
 * Extension methods that pair assigner functions implementing IActionLinkable, by position, so
 * each side forwards its actions to the other. Unlink clears those pairings.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    public static class ActionLink
    {
        public static void LinkWith(this IEnumerable<GenericAssignerFunction> leftFunctions, IEnumerable<GenericAssignerFunction> rightFunctions)
        {
            // Zip pairs elements by position and stops at the shorter list. With three linkable
            // functions on the left and two on the right, the third left function stays unlinked.
            // Functions that are not IActionLinkable are filtered out before pairing.
            var pairs = leftFunctions.AllActionLinkable().Zip(rightFunctions.AllActionLinkable(), (l, r) => new { Left = l, Right = r });
            
            foreach (var pair in pairs)
            {
                (pair.Left as IActionLinkable).LinkedPartner = pair.Right;
                (pair.Right as IActionLinkable).LinkedPartner = pair.Left;
            }
        }
    
        public static void Unlink(this IEnumerable<GenericAssignerFunction> assignerFunctions)
        {
            foreach (var assignerFunction in assignerFunctions.AllActionLinkable())
            {
                (assignerFunction as IActionLinkable).LinkedPartner = null;
            }
        }

        public static IEnumerable<GenericAssignerFunction> AllActionLinkable

            (this IEnumerable<GenericAssignerFunction> assignerFunctions)
        {
            return assignerFunctions.Where(x => x is IActionLinkable);
        }
    }
}
