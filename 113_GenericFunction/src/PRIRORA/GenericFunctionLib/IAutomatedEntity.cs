/*
 * Automation contract: enter write or replay, add value events, and query the write, snap and
 * write-on-touch states.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public interface IAutomatedEntity
    {
        void EnterWrite();

        void EnterReplay();

        void AddEvent(ValueEventArgs value, bool alwaysEnterWrite = false);

        bool InWrite();

        bool SnapModeCurrentlyActive();

        bool WriteOnTouchCurrentlyActive();
    }
}
