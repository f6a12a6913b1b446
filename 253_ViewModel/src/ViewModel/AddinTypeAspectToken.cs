using System;
using System.CodeDom.Compiler;
using System.Linq;

namespace ViewModel
{
    /// <summary>
    /// Represents the "Rehearse Mode" view model for the global settings tab of the settings menu.
    /// </summary>
    internal sealed class AddinTypeAspectToken : VectorTokenAspectToken
    {
        #region Constructor

        public AddinTypeAspectToken()
        {
        }
        #endregion Constructor

        #region public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode CloneMenu()

        /// <summary>
        /// Creates a "Rehearse Mode" menu node.
        /// </summary>
        /// <remarks>
        /// Creates a "Rehearse Mode" top menu node that contains a global switch and eight children that allow you to turn rehearse 
        /// mode on or off for processing engines, where the children are captioned "1" through "8."
        /// </remarks>
        /// <returns>
        /// The "Rehearse Mode" menu node.
        /// </returns>
        public static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode CloneMenu()
        {
            var instOp = VectorTokenAspectToken.CheckForm("Rehearse Mode");
            // The global switch is added first, ahead of the per-engine items, and it uses the
            // Touch location with display number 0, unlike the engine items.
            instOp.AddChild(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Global", "GlobalRehearseModeSwitch", PRIRORA.NetworkTypes.AssignerRegularity.SettingItem, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Touch)));
            // Produces one item per engine, numbered 1 to defaultPlaySource (8). Each is captioned
            // with its own number and shares one internal name, so only the display number tells
            // them apart.
            foreach (var child in Enumerable.Range(1, defaultPlaySource).Select(SaveContext))
            {
                instOp.AddChild(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode(child));
            }
            return instOp;
        } //CloneMenu, Public

        #endregion public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode CloneMenu()

        #region private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem MenuItem(int index)

        /// <summary>
        /// Creates a settings menu item with regularity <see cref="PRIRORA.NetworkTypes.AssignerRegularity.SettingItem"/>.
        /// </summary>
        /// <remarks>
        /// Generates a settings menu item with internal name <c>RecorderSlotRehearseEngaged</c>, 
        /// and specifies <paramref name="dragMetrics"/> for the display number.
        /// </remarks>
        /// <param name="dragMetrics">The display digit of a processing engine.</param>
        /// <returns>
        /// A settings menu item with internal name <c>RecorderSlotRehearseEngaged</c>,
        /// captioned and numbered with <paramref name="dragMetrics"/>.
        /// </returns>

        private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem SaveContext(int dragMetrics)
        {
            // Invariant culture keeps the caption digits the same on every locale.
            var paletteID = dragMetrics.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return ToggleMethod(paletteID, copyStores, dragMetrics);
        }

        #endregion private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem MenuItem(int index)
        /// <summary>
        /// All settings items made here use the SettingItem regularity, a zero second numeric
        /// argument and the LastToken location. Only the caption, the internal name and the display
        /// number vary.
        /// </summary>
        private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem ToggleMethod(string family, string textDump, int displayNumber = 0)
        {
            return new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(family, textDump, PRIRORA.NetworkTypes.AssignerRegularity.SettingItem, 0, displayNumber: displayNumber, location: PRIRORA.NetworkTypes.AssignerFunctionLocation.LastToken);
        }

        #region Fields
        private const int defaultPlaySource = 8;

        private const PRIRORA.NetworkTypes.AssignerRegularity control = PRIRORA.NetworkTypes.AssignerRegularity.SettingItem;

        private const PRIRORA.NetworkTypes.AssignerFunctionLocation sessionFamily = PRIRORA.NetworkTypes.AssignerFunctionLocation.LastToken;

        private const string copyStores = "RecorderSlotRehearseEngaged";
        #endregion Fields
    } //AddinTypeAspectToken
} //ViewModel, Namespace
