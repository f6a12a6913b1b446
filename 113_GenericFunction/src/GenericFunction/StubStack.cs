using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Node set whose aspect never changes; the constructor argument is taken and not kept.
    /// </summary>
    public class StubStack : NodeSet
    {
        public StubStack(IconDesigner deployInline)
        {
        }

        /// <summary>
        /// A stub to abide to the base class's signature. Nothing needs
        /// to change about the assignment, so do nothing.
        /// </summary>
        /// <param name="nextPropStore"></param>
        public override void ChangeAspect(ValueEventArgs nextPropStore)
        {
            // Left empty on purpose, so the current assignment stays exactly as it was.
            return;
        }
    }
}
