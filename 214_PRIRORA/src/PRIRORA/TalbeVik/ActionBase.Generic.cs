/*
 * Extends the untyped action base with a read-only Settings property of the given type, passing
 * the constructor flags through unchanged.
 */
namespace PRIRORA.TalbeVik
{
    public abstract class ActionBase<TSettings> : ActionBase
    {
        public abstract TSettings Settings
        {
            get;
        }

        protected ActionBase(int uid, bool armed, bool oneShot) : base(uid, armed, oneShot)
        {
        }
    }
}
