using AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Base class for settings voices.
    /// </summary>
    /// <typeparam name="TEnum">The type of enum to act as the setting value type</typeparam>
    internal abstract class ConfigSettings<TEnum> : BitmapCollection<TEnum>
        where TEnum : struct 
    {
        /// <summary> Creates a settings voice.</summary>
        /// <param name="baseName"> Base name of the voice to create.</param>
        /// <param name="activeFont">Determines the type of control element which contains this voice</param>
        /// <param name="sessionCache">FK of the control element which contains this voice</param>
        /// <param name="uriHandle">The FK of the voice type for this voice.</param>
        /// <param name="pathCache">List of legends for enum values</param>
        /// <param name="uriCache">Current value of setting</param>
        /// <param name="progressCache">True to disable input for the voice</param>
        protected ConfigSettings(string baseName, AssignerRegularity activeFont, int sessionCache, int uriHandle, string[] pathCache, TEnum uriCache, bool progressCache)
            : base(new EnumValueEventArgs<TEnum>((uriCache)))
        {
            // The voice shows the enum through pathCache legends, one per value.
            var voice = new ActionProvider<TEnum>(baseName, activeFont, sessionCache, uriHandle, pathCache, this, DisplayAs.Enums);
            // Read-only settings use StoreContext storage; writable ones are kept in DSP AP
            // memory. Slave regularities get ProcessToken, all others StoreAttribute.
            HidePlugin(voice, 
                progressCache ? (Directory)new StoreContext(this) : new ControlStream(this, GenericStorageProjectItemType.DspApMemory),
                AssignerRegularityHelper.IsSlaveRegularity(activeFont) ? (ConfigStream)new ProcessToken(this) : new StoreAttribute(this));
            // Read-only voices also have their input disabled, not just their storage changed.
            if (progressCache)
            {
                voice.SetInputValidity(InputValidity.Disabled, true);
            }
        }
    }
}
