/*
 * Wraps enum-valued assigner functions so that each type builds its own assigner, storage and
 * grouping parts and passes them to SetFunctions. DeviceStack uses a list-display assigner,
 * snapshot storage registered through the serializer's AddAction, and no grouping. It raises
 * currentUrl when ShowOptions is called through TextFileProvider, and on UpdateHardware only while
 * the serializer reports UpdateToolbox. FileLayout passes each enum input on to messageInstance
 * subscribers. StoreSite picks its grouping from the regularity and its storage from the editable
 * flag.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    internal class DeviceStack<TEnum> : EnumGenericFunction<TEnum>,
      TextFileProvider where TEnum : struct
    {
        /// <summary>
        /// Kept so that every UpdateHardware call can check the serializer's UpdateToolbox flag.
        /// </summary>
        protected readonly ServerSerializer captionInitialized;

        public DeviceStack(string name, AssignerRegularity regularity,
          int firstIndex, int secondIndex, string[] legends,
          ServerSerializer serializer, EnumValueEventArgs<TEnum> defaultValue,
          System.Collections.Generic.IEnumerable<TEnum> allowedValues=null)
          : base(defaultValue, allowedValues)
        {
            captionInitialized = serializer;

            // The storage part gets serializer.AddAction, so snapshot storage goes through the
            // same serializer this instance keeps.
            SetFunctions(
                new EnumGenericAssignerFunction<TEnum>(
                      name, regularity, firstIndex, secondIndex, legends,
                      this, DisplayAs.List),
                new SnapshotStorageGenericStorage(this, serializer.AddAction),
                new NoGenericGrouping(this));
        }

        public event EventHandler currentUrl;
        private void RaiseCurrentUrl()
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null reference.
            EventHandler handler = currentUrl;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the enum value held in the base class's CurrentEnumValue.
        /// </summary>
        public TEnum EnableServer { get { return CurrentEnumValue.EnumValue; } }

        void TextFileProvider.ShowOptions()
        {
            RaiseCurrentUrl();
        }

        protected override void UpdateHardware()
        {
            // When UpdateToolbox is false, a hardware update raises no event.
            if (captionInitialized.UpdateToolbox)
            {
                RaiseCurrentUrl();
            }
        }
    }

    internal abstract class ViewEventArgs : MemoryInfo
    {
        protected ViewEventArgs()
        {
        }
        /// <summary>
        /// Each member returns a fixed empty result (false, null or nothing) and ignores its
        /// arguments.
        /// </summary>
        public bool BuildNetwork(AssignerRegularity regularity, int index)
        { return false; }
        public int? RemoveLine()
        { return null; }
        public PaneSite UpdateStore { get { return null; } }
        public void ProcessDatabase()
        { }
        public ProcessCollection DetachProcess()
        { return null; }
    }

    internal class FileLayout<TEnum> : PRIRORA.AssignerLib.EnumAssignerFunction<TEnum>
      where TEnum : struct
    {
        public FileLayout(string name, AssignerRegularity regularity,
          int firstIndex, int secondIndex, TEnum defaultValue,
          string[] legends)
          : base(name, regularity, firstIndex, secondIndex, defaultValue)
        {
            AddLegends(legends);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Input that is not an EnumValueEventArgs<TEnum> fails the cast and is ignored.
            EnumValueEventArgs<TEnum> enumArgs = e as
                                                             EnumValueEventArgs<TEnum>;
            if (enumArgs != null)
            {
                Action<TEnum> handler = messageInstance;
                if (handler != null)
                {
                    handler(enumArgs.EnumValue);
                }
            }
        }

        public event Action<TEnum> messageInstance;
    }

    internal abstract class StoreSite<TEnum>
      : EnumGenericFunction<TEnum>
      where TEnum : struct
    {
        protected StoreSite(string name, AssignerRegularity regularity,
          int firstIndex, int secondIndex, string[] legends,
          TEnum defaultValue, bool editable,
          System.Collections.Generic.IEnumerable<TEnum> allowedValues=null)
          : base(new EnumValueEventArgs<TEnum>(defaultValue), allowedValues)
        {
            var assignerFunction = new EnumGenericAssignerFunction<TEnum>(
                name, regularity, firstIndex, secondIndex, legends, this, DisplayAs.List);
            // A slave regularity links the function to its master. Any other regularity gets a
            // grouping that has no master/slave link.
            var groupingChoice =
              (((regularity.IsSlaveRegularity()))
                 ? (((GenericGrouping)(new LinkToMasterSlaveGenericGrouping(this))))
                 : ((new PRIRORA.GenericFunctionLib.GenericFunctionLib.NoGroupingMasterSlaveGenericGrouping(this))));
            var grouping = groupingChoice;
            // Non-editable functions get snapshot showfile storage. Editable ones get no storage.
            var storage =
              (((!(editable)))
                 ? (((GenericStorage)(new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Snapshot))))
                 : ((new NoGenericStorage(this))));

            SetFunctions(assignerFunction, storage, grouping);
            // Editable functions also mark their assigner input as Editable.
            if (editable)
            {
                assignerFunction.SetInputValidity(InputValidity.Editable, true);
            }
        }
    }
}
