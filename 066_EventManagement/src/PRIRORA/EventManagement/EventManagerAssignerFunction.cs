/*
 * Serves as the base for the event manager's panel functions. It fixes the AssignerFunction
 * settings they share (valid input and output, unknown display units, LED colour not set) and
 * keeps the EventManager that overriding subclasses forward input to.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement
{
    #region EMAssignerFunction

    public abstract class EventManagerAssignerFunction : AssignerFunction
    {
        protected readonly EventManager m_eventManager;

        protected EventManagerAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            DisplayAs display, EventManager eventManager)
            : base(name, regularity, regular, index, display, null, InputValidity.InputValid, OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // Stored as given with no null check, and read by subclasses through the protected
            // readonly field.
            m_eventManager = eventManager;
        }

        /// <summary>
        /// Display-only panel functions take no input; the others override this.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    #endregion
}
