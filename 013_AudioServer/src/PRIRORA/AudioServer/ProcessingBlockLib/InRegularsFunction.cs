/*
 * Assigner that holds a lock-protected set of regulars for a target regularity and shows it on
 * displays as an int list. In subtractive mode the flag given to SetRegular is inverted, so true
 * removes and false adds, and initialInState likewise chooses between a full and an empty start
 * set. Input is ignored; the set changes only through SetRegular.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class InRegularsFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// One shared empty list, sent whenever the set is empty.
        /// </summary>
        private static readonly IntListValueEventArgs emptyList = new IntListValueEventArgs(new List<int>());
        private readonly object syncObject = new object();
        private readonly HashSet<int> regulars;
        private readonly AssignerRegularity targetRegularity;
        private readonly bool subtractiveMode;

        public InRegularsFunction(string name, AssignerRegularity regularity, int regular, int index, AssignerRegularity targetRegularity, bool subtractiveMode = false, bool initialInState = false) :
            base(name, regularity, regular, index,
        DisplayAs.DisplayAsIntList, null,
        InputValidity.InputValid, OutputValidity.OutputValid,
        DisplayUnits.DisplayUnitsUnknown, LedColourType.Green)
        {
            this.subtractiveMode = subtractiveMode;
            this.targetRegularity = targetRegularity;

            // E.g. subtractive with initialInState false starts with all regulars of the target;
            // non-subtractive with false starts empty.
            bool setToAllModesAvailable = subtractiveMode ? !initialInState : initialInState;

            this.regulars = setToAllModesAvailable ? new HashSet<int>(AssignerRegularityHelper.AllRegulars(this.targetRegularity)) : new HashSet<int>();
            this.SendRegulars(this.regulars.Count > 0 ? this.regulars.ToList() : null);
        }

        public void SetRegular(int regular, bool regularIn)
        {
            bool changed;
            List<int> list = null;

            bool onlyRegulars = this.subtractiveMode ? !regularIn : regularIn;
            lock (this.syncObject)
            {
                if (onlyRegulars)
                {
                    changed = this.regulars.Add(regular);
                }
                else
                {
                    changed = this.regulars.Remove(regular);
                }

                // The list is copied under the lock; if the set became empty, list stays null,
                // which SendRegulars turns into the empty list.
                if (changed && this.regulars.Count > 0)
                {
                    list = this.regulars.ToList();
                }
            }

            // Send any update AFTER releasing the lock
            if (changed)
            {
                // Adding a regular already present or removing one that is absent sends nothing.
                SendRegulars(list);
            }
        }

        private void SendRegulars(List<int> list)
        {
            ValueEventArgs value;

            if (list == null ||
                list.Count == 0)
            {
                // If no buses matches, send empty list
                value = emptyList;
            }
            else
            {
                value = new RegularityIntListValueEventArgs(this.targetRegularity, list);
            }

            this.SendToDisplays(value);
        }

        protected override void Input(ValueEventArgs e)
        {
            // We should never get an input on here, so ignore it.
        }
    }
}
