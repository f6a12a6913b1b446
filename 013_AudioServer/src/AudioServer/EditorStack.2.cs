/*
 * Abstract base for enum-valued settings. The constructor builds a value-selection converter,
 * picks a menu object by whether the database ID is a slave regularity and an access object by
 * changeLight, and hands all three to ReduceDatabase. It then marks the converter's input as fake
 * when changeLight is set.
 */
using System.Collections.Generic;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {

    internal abstract class EditorStack<EventMatrix> : FormHelper<EventMatrix>
        where EventMatrix : struct {

        protected EditorStack(string controlName, AssignerRegularity databaseID, int leftMapping, int rightMapping,
							  string[] imprint, EventMatrix value, bool changeLight, 
							  IEnumerable<EventMatrix> disabledValues = null)

            : base(new EnumValueEventArgs<EventMatrix>(value), disabledValues) {


            var monitor = new ControlConverter<EventMatrix>(controlName, databaseID, leftMapping, rightMapping,
                imprint, this, DisplayAs.ValueSelection);

            // The cast gives the conditional the common type TeltanexDesigner; without it C#
            // cannot type the expression from two unrelated branch types.
            TeltanexDesigner menu = AssignerRegularityHelper.IsSlaveRegularity(databaseID)
                ? (TeltanexDesigner)new PathProvider(this)
                : new ProjectInvoker(this);

            NodeSet access = changeLight
                ? (NodeSet)new StubStack(this)
                : new BitmapLayout(this, GenericStorageProjectItemType.ILightAccess);

            ReduceDatabase(monitor, access, menu);

            // Runs after ReduceDatabase, so the flag is set on a converter that is already wired
            // in.
            if (changeLight) {
                monitor.SetInputValidity(InputValidity.FakeInput, true);
            }
        }
    }
}
