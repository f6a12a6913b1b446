/*
 * Base for audio channels that display a component name built from a default name and an optional
 * user name. Setting DefaultNameParameter pushes a fresh default name. Setting NameParameter
 * detaches the name-change handlers, swaps the parameter, reattaches them and rebuilds the
 * displayed name. Derived classes supply the name sources and the handler registration, and rename
 * and remove requests through INamed are always refused by returning false.
 */
using SolteRen.Routing;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System.Globalization;
using SolteRen;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Class describing a Tempest Dante device's audio channel.
    /// </summary>
    public abstract class GenericDanteDeviceAudioChannel : DanteDeviceIO, INamed
    {
        [CanBeNull]
        private StringDeviceParameter defaultNameParameter;

        [CanBeNull]
        private StringDeviceParameter nameParameter;

        protected abstract void RegisterForNameChanges();

        protected abstract void UnregisterForNameChanges();

        #region Constructors
        /// <summary>
        /// Protected constructor for derived classes to use.
        /// </summary>
        /// <param name="channelDomainsProvider">Object that produces domain objects to pass to the visible devices and instantiate them.</param>
        /// <param name="routingChannel">Routing channel that this object will wrap, if any.</param>
        protected GenericDanteDeviceAudioChannel([NotNull] IProvidesChannelDomains channelDomainsProvider, [CanBeNull] Channel routingChannel = null)
            : base(channelDomainsProvider)
        {
            RoutingChannel = routingChannel;
        }
        #endregion
        /// <summary>
        /// Without an override, the default name is the channel number formatted in invariant
        /// culture, such as "7".
        /// </summary>
        protected virtual string GenerateDefaultName() => $"{Number.ToString(CultureInfo.InvariantCulture)}";
        /// <summary>
        /// Empty by default, which makes RefreshName show the default name alone.
        /// </summary>
        protected virtual string GenerateName() => string.Empty;

        [CanBeNull]
        public StringDeviceParameter DefaultNameParameter
        { get => defaultNameParameter; set { defaultNameParameter = value; ((INamed)this).RefreshDefaultName(); } }
        [CanBeNull]
        public StringDeviceParameter NameParameter
        { get => nameParameter; set { UnregisterForNameChanges(); nameParameter = value; RegisterForNameChanges(); ((INamed)this).RefreshName(); } }

        void INamed.RegisterForNameChanges()
        {
            RegisterForNameChanges();
        }

        void INamed.UnregisterForNameChanges()
        {
            UnregisterForNameChanges();
        }

        void INamed.RefreshDefaultName()
        {
            // Does nothing while no default name parameter is set.
            DefaultNameParameter?.ProcessNativeValue(GenerateDefaultName());
        }
        void INamed.RefreshName()
        {
            var defaultName = GenerateDefaultName();
            var name = GenerateName();
            // Shows the default name alone when the name is empty, parses to this channel's
            // Number, or equals the default; otherwise it joins both. With Number 3 and default
            // "3", a name of "Vox" gives "3: Vox", while "3" or "" gives "3".
            if (string.IsNullOrEmpty(name) || uint.TryParse(name, out var number) && number == Number || name.Equals(defaultName)) { PushComponentName(defaultName); return; }
            PushComponentName(defaultName + ": " + name);
        }

        bool INamed.RequestSetName(string name, System.Action onCompleted)
        {
            return false;
        }

        bool INamed.RequestRemoveName(System.Action onCompleted)
        {
            return false;
        }
    }
}
