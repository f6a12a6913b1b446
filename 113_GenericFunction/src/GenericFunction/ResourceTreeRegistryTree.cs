/*
 * Front-end for enum-valued functions backed by ReferenceContextRegistryTree. ClearDrive never
 * reports a lock. It accepts only EnumValueEventArgs of the same enum type, logs and throws for
 * anything else, and wraps the enum value in a new args object. CollatePrepareData puts the
 * back-end's permitted entries into the prepare data before the base fills in the rest.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ResourceTreeRegistryTree<TEnum> : PathInfoRegistryTree where TEnum : struct
    {
        public ResourceTreeRegistryTree(FunctionId functionId, string[] legends, ReferenceContextRegistryTree<TEnum> function, DisplayAs displayAs = DisplayAs.Slider)
            : base(functionId, displayAs, legends, function) {}

        public ResourceTreeRegistryTree(string name, AssignerRegularity regularity, int id, int subId, string[] legends, ReferenceContextRegistryTree<TEnum> function, DisplayAs displayAs = DisplayAs.Slider)
            : this(new FunctionId(name, regularity, id, subId), legends, function, displayAs)
        {
        }

        public override ValueEventArgs ClearDrive(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs rawValue, out bool locked)
        {
            locked = false;

            if (!(rawValue is EnumValueEventArgs<TEnum>))
            {
                OptionsFactoryRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0, 
                    "linkedRawInputVal is not an EnumValueEventArgs, it is {0}",
                    rawValue.GetType());
                OptionsFactoryRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0,
                    "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException("linkedRawInputVal", "not an EnumValueEventArgs");
            }

            var enumValueEventArgs = (EnumValueEventArgs<TEnum>)rawValue;

            var value = enumValueEventArgs.EnumValue;

            // Only the enum value is carried into the new args; other fields of rawValue are not
            // copied here.
            return new EnumValueEventArgs<TEnum>(value);
        }

        protected override void CollatePrepareData()
        {
            // Created on the first call and reused on later calls.
            if (PrepareData == null) PrepareData = new EnumPrepareEventArgs<TEnum>();

            var prepargs = (EnumPrepareEventArgs<TEnum>) PrepareData;
            // The cast holds because both constructors take only a
            // ReferenceContextRegistryTree<TEnum> back-end. A back-end without a restriction set
            // publishes null entries.
            var func = (ReferenceContextRegistryTree<TEnum>) OpenToolbarAndTestStream;
            prepargs.ValidEnumEntries = func.EnablePage;

            base.CollatePrepareData();
        }
    }
}
