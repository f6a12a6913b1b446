/*
 * Holds the members of one intercancelling group. When one member is pressed, it injects a Release
 * into every other member that reports itself pressed. Members join from their own constructors,
 * and the list keeps a duplicate if the same function is added twice.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class MomentarySwitchLedDawAssignerFunctionIntercancelSet
    {
        public MomentarySwitchLedDawAssignerFunctionIntercancelSet()
        {
            m_switchFunctions = new List<IntercancellingSwitchLedDawAssignerFunction>();
        }

        public void AddSwitchFunction(IntercancellingSwitchLedDawAssignerFunction functionToAdd)
        {
            m_switchFunctions.Add(functionToAdd);
        }

        public void ActOnFunctionPress(IntercancellingSwitchLedDawAssignerFunction pressedFunction)
        {
            foreach (IntercancellingSwitchLedDawAssignerFunction functionToCheck in m_switchFunctions)
            {
                // The comparison is by reference, so the pressed function itself is never
                // released.
                if (functionToCheck != pressedFunction && functionToCheck.IsPressed())
                {
                    functionToCheck.InjectRelease();
                }
            }
        }

        private readonly List<IntercancellingSwitchLedDawAssignerFunction> m_switchFunctions;
    }
}
