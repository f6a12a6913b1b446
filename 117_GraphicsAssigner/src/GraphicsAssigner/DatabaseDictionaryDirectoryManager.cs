using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Extension methods for soft key function menu items.
    /// </summary>
    internal static class DatabaseDictionaryDirectoryManager
    {
        /// <summary>
        /// Sets the context display of the menu item from the path labels, or from the given default labels.
        /// </summary>
        /// <param name="menuItem">The menu item.</param>
        /// <param name="defaultLabels">The default labels by regularity and regular.</param>
        public static void AttachComponent(this SoftKeyFunctionMenuItem menuItem, Dictionary<Tuple<AssignerRegularity, int>, string> defaultLabels)
        {
            PriroraAssert.Assert(menuItem != null);
            PriroraAssert.Assert(defaultLabels != null);
            // Display-number items take their label from the live path label; others use the
            // default table, or an empty label when no entry matches.
            if (menuItem.IsDisplayNumber)
            {
                menuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel(menuItem.Regularity, menuItem.Regular);
            }
            else
            {
                Tuple<AssignerRegularity, int> pathKey = Tuple.Create(menuItem.Regularity, menuItem.Regular);
                // The key is the item's regularity and regular, so the index plays no part in the
                // label lookup.
                menuItem.ContextDisplay = defaultLabels.ContainsKey(pathKey) ? defaultLabels[pathKey] : string.Empty;
            }
        }
    }

    /// <summary>
    /// Used for self-activation of blocks.
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.AssignerControl" />
    internal class ProcessCollectionDirectoryManager : AssignerControl
    {
        private readonly AspectTreeDirectoryManager selectionManager;
        private bool isOn;

        public ProcessCollectionDirectoryManager(FunctionId functionId, AspectTreeDirectoryManager selectionManager)
            : base($"{functionId.Name}.SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
        {
            this.selectionManager = selectionManager;
        }

        public bool IsOn
        {
            get { return isOn; }
            private set { isOn = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (selectionManager != null)
            {
                selectionManager.SaveReference(e);
            }
        }

        public override void Display(ValueEventArgs e)
        {
            LedValueEventArgs led = e as LedValueEventArgs;
            if (led != null)
            {
                LedStatus ledStatus = led.LedStatus;
                // Any status other than Off, and also the zero status, counts as on.
                IsOn = (ledStatus != LedStatus.Off) && (ledStatus != 0);
                if (selectionManager != null)
                {
                    // When on, the group manager's OnArgs replace the raw LED value if it is set;
                    // otherwise the received LED value passes through.
                    selectionManager.DetachPackage((IsOn && selectionManager.Group.Manager.OnArgs != null) ? selectionManager.Group.Manager.OnArgs :  led);
                }
            }
        }
    }

    /// <summary>
    /// A selection function that shows cached prepare data and forwards received values to its selection manager.
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.AssignerFunction" />
    internal class ConfigDictionaryDirectoryManager : AssignerFunction
    {
        private readonly AspectTreeDirectoryManager selectionManager;
        private PrepareEventArgs cachedPrepareData;

        public ConfigDictionaryDirectoryManager(FunctionId functionId, AspectTreeDirectoryManager selectionManager)
            : base(functionId, DisplayAs.TileBitmap, null, InputValidity.AssignableOnly, OutputValidity.AssignableOnly, DisplayUnits.Displays, LedColourType.Red, true)
        {
            this.selectionManager = selectionManager;
        }

        public void RemoveDrive(PrepareEventArgs prepareData)
        {
            // A clone is cached so later changes to the caller's prepare data do not change what
            // this function reports.
            cachedPrepareData = prepareData.Clone() as PrepareEventArgs;
            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            if (cachedPrepareData == null)
            {
                // With no cached data, the base class builds the prepare data as usual.
                base.CollatePrepareData();
                return;
            }
            PrepareData = cachedPrepareData;
        }

        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// <para>The value is forwarded to the selection manager.</para>
        /// </summary>
        /// <param name="e">Value received, expected to be a switch value.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Every value is forwarded unchanged, whatever its type; the selection manager must
            // handle non-switch values.
            selectionManager.ShowSymbol(e);
        }
    }

    /// <summary>
    /// Class to hold options information
    /// <para>Expects to receive an integer from Options and then sends a tally to the display of the selected row</para>
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.AssignerFunction" />
    internal class OptionsInfoDirectoryManager : AssignerFunction
    {
        public OptionsInfoDirectoryManager(string name) : base($"{name}.SelectedIndex", AssignerRegularity.Level, 0, 0, DisplayAs.RegularityRegularValue, null,
            InputValidity.ProfileOnly, OutputValidity.AssignableOnly, DisplayUnits.Displays, LedColourType.Red, true)
        {
        }

        public int QuoteDockingPane
        {
            set
            {
                // Write-only: each assignment sends the index straight to displays, and nothing is
                // stored.
                SendToDisplays(new IntValueEventArgs(value));
            }
        }

        /// <summary>
        /// ignore received value
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
