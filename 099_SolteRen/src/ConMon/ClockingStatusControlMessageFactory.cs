namespace SolteRen.ConMon
{
    /// <summary>
    /// Holds no state and has no members beyond its constructor.
    /// </summary>
    sealed public class ClockingStatusControlMessageFactory
    {
        public ClockingStatusControlMessageFactory()
        {
        }
    }
}
