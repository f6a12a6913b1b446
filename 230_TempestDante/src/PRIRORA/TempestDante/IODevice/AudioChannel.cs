/*
 * Base class for a device's audio channels that keeps the name parameter, the default name
 * parameter and a displayed component name in step. Edits to the name parameter arrive through its
 * ValueUpdated event and become set or remove requests, which subclasses implement. When a request
 * is refused or fails, the previous value is put back. RefreshName reads the current name back
 * from the subclass and pushes a combined label. BuildParameters also ties the meter slot
 * parameter to the overload flag parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class AudioChannel : DanteDeviceIO, INamed, IMeterable
    {
        protected AudioChannel(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
        }

        public abstract StringDeviceParameter DefaultNameParameter { get; }
        public abstract StringDeviceParameter NameParameter { get; }

        public abstract bool RequestSetName(string newName, Action actionOnFailure);
        public abstract bool RequestRemoveName(Action actionOnFailure);

        /// <summary>
        /// Subscribes the handler to whatever NameParameter returns at this moment; with no name
        /// parameter nothing is subscribed.
        /// </summary>
        public virtual void RegisterForNameChanges()
        {
            var nameParameter = NameParameter;
            if (nameParameter != null)
            {
                nameParameter.ValueUpdated += OnNameParameterValueUpdated;
            }
        }

        public virtual void UnregisterForNameChanges()
        {
            var nameParameter = NameParameter;
            if (nameParameter != null)
            {
                nameParameter.ValueUpdated -= OnNameParameterValueUpdated;
            }
        }

        private void OnNameParameterValueUpdated(object sender, SolraLor.Parameters.ParameterValueUpdatedEventArgs<string> args)
        {
            // A null Value is ignored; an empty string asks for the name to be removed, and any
            // other string asks for it to be set.
            if (args?.Value != null)
            {
                // The same action serves as the request's failure callback and as the refusal path
                // below, and both restore args.OldValue into the parameter.
                Action action = () => NameChangeRequestFailed(args.OldValue);
                if (!(args.Value.Length == 0 ?
                    RequestRemoveName(action) :
                    RequestSetName(args.Value, action)))
                {
                    // When the request is not accepted at all, the restore runs on a continuation
                    // after 25 ms instead of inside this handler.
                    Task.Delay(25).ContinueWith(task => action());
                }
            }
        }

        protected void NameChangeRequestFailed(string oldValue)
        {
            NameParameter?.ProcessNativeValue(oldValue);
        }

        public void RefreshDefaultName()
        {
            DefaultNameParameter?.ProcessNativeValue(GenerateDefaultName());
        }

        public void RefreshName()
        {
            var namePointParameter = NameParameter;
            if (namePointParameter != null)
            {
                var defaultName = GenerateDefaultName();
                var name = GenerateName();

                namePointParameter.ProcessNativeValue(name);

                // The bare default name is pushed when the name is empty, equals the default, or
                // parses as an unsigned number equal to Number; e.g. with Number 3, the name "3"
                // pushes "3" and the name "Kick" pushes "3: Kick".
                if (string.IsNullOrEmpty(name) || (uint.TryParse(name, out var result) && result == Number) || name.Equals(defaultName))
                {
                    PushComponentName(defaultName);
                }
                else
                {
                    PushComponentName($"{defaultName}: {name}");
                }
            }
        }

        /// <summary>
        /// Invariant culture keeps the digits the same whatever the machine's locale is.
        /// </summary>
        protected virtual string GenerateDefaultName()
        {
            return Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty by default, so RefreshName pushes only the default name unless a subclass supplies
        /// a name.
        /// </summary>
        protected virtual string GenerateName()
        {
            return string.Empty;
        }

        public MeterSlotDeviceParameter MeterSlotParameter { get; protected set; }
        public SignalOverloadFlagDeviceParameter SignalOverloadFlagParameter { get; protected set; }

        /// <summary>
        /// The first parameter of each type is taken, or null if there is none; these lookups and
        /// the link run before base.BuildParameters.
        /// </summary>
        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            MeterSlotParameter = DeviceParameters.OfType<MeterSlotDeviceParameter>().FirstOrDefault();
            SignalOverloadFlagParameter = DeviceParameters.OfType<SignalOverloadFlagDeviceParameter>().FirstOrDefault();

            LinkMeterSlotToOverloadFlag();

            base.BuildParameters(localOwnershipParameter);
        }

        /// <summary>
        /// With no overload flag nothing is linked; a missing meter slot links null into the flag.
        /// </summary>
        private void LinkMeterSlotToOverloadFlag()
        {
            var signalOverloadFlagDeviceParameter = SignalOverloadFlagParameter;
            if (signalOverloadFlagDeviceParameter != null)
            {
                signalOverloadFlagDeviceParameter.MeterSlotParameter = MeterSlotParameter;
            }
        }
    }
}
