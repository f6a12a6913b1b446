/*
 * Holds the data shared by all output action kinds and the firing rule. Fire acts only while
 * armed: it calls DoFire with the uid, disarms one-shot actions and marks the action fired.
 */
using System;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.TalbeVik.OutputActionLib
{
    /// <summary>
    /// Base class for output action.
    /// </summary>
    public abstract class OutputAction : ActionBase<OutputActionEventArgs>
    {
        private readonly IOutputActionData data;

        protected OutputAction(int uid, IOutputActionData data, bool armed, bool oneShot)
            : base(uid, armed, oneShot)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public IOutputActionData Data => data;

        public delegate void DoFireFn(int uid);

        public DoFireFn DoFire { get; set; }
        public DoFireFn ExternalActionFire { get; set; }

        public void Fire()
        {
            if (!Armed)  return;

            // If DoFire is unset, the action still counts as fired.
            DoFire?.Invoke(Uid);

            // A one-shot action disarms after its first call, so any later Fire call returns
            // early.
            if (OneShot)  Armed = false;
            HasFired = true;
        }

        public override string ToString()
        {
            return base.ToString() + " Armed:" + Armed + " OneShot:" + OneShot + " Fired:" + HasFired + " Data:" +
                   Data;
        }

        public sealed override IComparable SortOn => Data;
    }
}
