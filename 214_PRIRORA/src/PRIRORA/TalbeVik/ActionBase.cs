/*
 * Holds the state shared by every action: a fixed uid, an armed flag, a one-shot flag and a fired
 * flag that derived classes set through the protected setter. Arming an action, or changing its
 * one-shot mode either way, clears the fired flag, so a fired state never carries over into a new
 * arming or mode. Each subclass supplies a comparable SortOn key.
 */
using System;

namespace PRIRORA.TalbeVik
{
    public abstract class ActionBase
    {
        public abstract IComparable SortOn
        {
            get;
        }

        private readonly int uid;
        private bool armed;

        internal ActionBase(int uid, bool armed, bool oneShot)
        {
            this.uid = uid;
            this.armed = armed;
            this.oneShot = oneShot;
        }

        public int Uid
        {
            get
            {
                return uid;
            }
        }

        public bool Armed
        {
            get
            {
                return armed;
            }
            set
            {
                // Only a real change has an effect: setting true while already armed keeps
                // HasFired, and disarming never clears it.
                if (armed != value)
                {
                    armed = value;
                    if (armed)
                    {
                        hasFired = false;
                    }
                }
            }
        }

        private bool oneShot;

        public bool OneShot
        {
            get
            {
                return oneShot;
            }
            set
            {
                if (oneShot != value)
                {
                    oneShot = value;
                    hasFired = false;
                }
            }
        }

        private bool hasFired;

        public bool HasFired
        {
            get
            {
                return hasFired;
            }
            protected set
            {
                hasFired = value;
            }
        }
    }
}
