/*
 * A master-slave grouping whose masters are bus-controlled, but which passes values through
 * untouched and only reports changes in membership. Adding or removing a master raises this
 * grouping's MastersChanged. Once the last change of a batch is made, it raises SlavesChanged on
 * the master's own grouping, with this grouping as sender.
 */
namespace AudioServer.Common
{
    using System;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.NetworkTypes;

    internal class FormDesigner : MasterSlaveGenericGrouping
    {
        public FormDesigner(GenericFunction function)
            : base(function, masterIsControlledByBus: true)
        {
        }

        public event EventHandler SlavesChanged;

        public event EventHandler MastersChanged;

        private void RaiseMasterChanged(GenericFunction master, bool moreMasterChangesToFollow)
        {
            this.MastersChanged?.Invoke(this, EventArgs.Empty);
            // SlavesChanged is held back until moreMasterChangesToFollow is false, so a batch of
            // master changes notifies the master side once. This needs the master's grouping to be
            // a FormDesigner, because the as-cast gives null for any other type.
            if (!moreMasterChangesToFollow)
            {
                (master.GenericGrouping as FormDesigner).SlavesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false)
        {
            this.RaiseMasterChanged(newMaster, moreMasterChangesToFollow);
        }

        protected override void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false)
        {
            this.RaiseMasterChanged(masterRemoved, moreMasterChangesToFollow);
        }

        /// <summary>
        /// Grouping never alters values: the desired value is returned as given, and master values
        /// and lockout are ignored.
        /// </summary>
        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            return desiredDisplayVal;
        }

        /// <summary>
        /// The display value is the pre-grouping value, unchanged by any master.
        /// </summary>
        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            return preGroupingVal;
        }
    }
}
