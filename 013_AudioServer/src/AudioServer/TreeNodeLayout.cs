/*
 * An enum function over MonitorSectionAFLSource with an enum assigner displayed as an enum, saved
 * to showfile monitoring storage and left out of grouping. Its default value is None. Applying a
 * value only calls FindMenuItem on the BitmapInfo given at construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    class TreeNodeLayout : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>
    {
        #region Fields

        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource> DefaultValue =
            EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionAFLSource.None);
        private static readonly string[] ExistingValues = new string[] { "AAFL", "Alt AFL" };
        /// <summary>
        /// Set once by the constructor and used on every UpdateHardware call.
        /// </summary>
        private readonly BitmapInfo _userName;

        #endregion

        #region Constructors

        public TreeNodeLayout(string token, AssignerRegularity assignerRegulary, int assignerOffset, int customOrder, BitmapInfo userName)
            : base(DefaultValue, null, false)
        {
            _userName = userName;

            // Storage uses the same Monitoring project item type as ProcessTree.
            SetFunctions(
                new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>(token,
                    assignerRegulary, assignerOffset, customOrder, ExistingValues, this, DisplayAs.DisplayAsEnum),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                new NoGenericGrouping(this)
            );
        }

        #endregion

        #region Overrides

        protected override void UpdateHardware()
        {
            _userName.FindMenuItem();
        }


        #endregion
    }
}
