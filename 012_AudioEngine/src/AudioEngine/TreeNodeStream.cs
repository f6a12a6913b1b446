using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    //invoked when the DSP sends a status update (e.g. because a control change) for a filter
    //any client updates the filter parameters (e.g. because a change in the GUI), it will automatically
    //get a status update, so there is no need to update the GUI elements manually upon change.
    public class TreeNodeStream
    {
        /// <summary>
        /// Raised with a dictionary from band index to gain, in the order the values arrived.
        /// </summary>
        public event EventHandler<PRIRORA.NetworkTypes.IntFloatDictionaryValueEventArgs> firstName;

        /// <summary>
        /// Registers the handlers for message 40 (gains) and 66 (module status). The registration
        /// stays with nextPropStore for as long as that object lives.
        /// </summary>
        internal TreeNodeStream(FormSite nextPropStore)
        {
            nextPropStore.ReplaceDisk(40, new FormSite.BookmarkCollection(this.SignalDialog));
            nextPropStore.ReplaceDisk(66, new FormSite.BookmarkCollection(this.ChangePrimitives));
        }

        //THE CALLBACK: called by the framework when a gain update arrives
        //the package contains the number of values followed by the values themselves.
        private void SignalDialog(PathList nextPropStore)
        {
            float syncObjectCache;
            int activeManager;
            int wrapperDisposed;
            Dictionary<int, float> localConfig = new Dictionary<int, float>();

            //create a dict from array.
            for (activeManager = (int)nextPropStore.IncreaseWindow(), wrapperDisposed = 0; wrapperDisposed < activeManager; wrapperDisposed++)
            {
                // Each value is read, then narrowed to float.
                syncObjectCache = (float)nextPropStore.UnregisterTextFile();
                // Keys run 0 to count-1, so Add never meets a duplicate key. A count of zero or
                // less gives an empty dictionary, which is still raised.
                localConfig.Add(wrapperDisposed, syncObjectCache);
            }
            //invoke the event, if there are any subscribers.
            EventHandler<PRIRORA.NetworkTypes.IntFloatDictionaryValueEventArgs> activeMessage = this.firstName;
            if (activeMessage != null)
            {
                activeMessage(this, new PRIRORA.NetworkTypes.IntFloatDictionaryValueEventArgs(localConfig) );
            }
        }

        //THE CALLBACK: called by the framework when a module status update arrives
        //the package contains four sets of alarm and warning thresholds, followed by
        //three groups of module readings.
        private void ChangePrimitives(PathList nextPropStore)
        {
            WindowLayout[] reasonDisposed = new WindowLayout[4] { new WindowLayout(), new WindowLayout(), new WindowLayout(), new WindowLayout() };
            // Always reads exactly 16 values, four thresholds for each of four sets, in the order
            // high alarm, low alarm, high warning, low warning.
            for (int syncObjectCache = 0; syncObjectCache <= 3; syncObjectCache++)
            {
                reasonDisposed[syncObjectCache].HighAlarm = (float)nextPropStore.UnregisterTextFile();
                reasonDisposed[syncObjectCache].LowAlarm = (float)nextPropStore.UnregisterTextFile();
                reasonDisposed[syncObjectCache].HighWarning = (float)nextPropStore.UnregisterTextFile();
                reasonDisposed[syncObjectCache].LowWarning = (float)nextPropStore.UnregisterTextFile();
            }

            // One count is shared by all three groups; each group reads five values per entry.
            int reducePackage = (int)nextPropStore.IncreaseWindow();
            // The groups must be read in order, because each call moves the read position forward
            // in the package.
            OptionsTable[] dataCount = ReadModuleGroup(nextPropStore, reducePackage);

            OptionsTable[] uriAvailable_ = ReadModuleGroup(nextPropStore, reducePackage);

            OptionsTable[] idSet = ReadModuleGroup(nextPropStore, reducePackage);
        }

        //reads one group of module readings; entries are collected as they are read
        //so that storage follows the data actually present in the package.
        private static OptionsTable[] ReadModuleGroup(PathList nextPropStore, int reducePackage)
        {
            List<OptionsTable> group = new List<OptionsTable>();
            // A count of zero or less reads nothing and returns an empty array.
            for (int uriAvailable = 0; uriAvailable < reducePackage; uriAvailable++)
            {
                OptionsTable entry = new OptionsTable();
                // The presence flag is the inverse of the bit that was read.
                entry.SfpPresent = !nextPropStore.GenerateOutline();
                entry.Vcc = (float)nextPropStore.UnregisterTextFile();
                entry.Temp = (float)nextPropStore.UnregisterTextFile();
                entry.TxPwr = (float)nextPropStore.UnregisterTextFile();
                entry.RxPwr = (float)nextPropStore.UnregisterTextFile();
                group.Add(entry);
            }
            return group.ToArray();
        }
    }
}
