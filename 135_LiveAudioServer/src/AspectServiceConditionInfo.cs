/*
 * Holds a network device name as a shared text function in the global configuration: it starts as
 * an empty string, is kept in console storage and is not grouped. Each time the base class asks it
 * to update hardware, it raises NameChanged so that listeners learn the new name.
 */
namespace LiveAudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using System;
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class AspectServiceConditionInfo : TextGenericFunction
    {
        public AspectServiceConditionInfo()
            : base(new TextValueEventArgs(String.Empty))
        {
            this.SetFunctions(new TextGenericAssignerFunction(
                functionId, names, this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));

            // The DisconnectNetwork flag is checked only once, in the constructor; when it is set,
            // the name function becomes read-only from the start.
            if (WindowTokenConditionInfo.DisconnectNetwork)
                this.GenericAssignerFunction.SetInputValidity(InputValidity.ReadOnly);
        }

        static readonly string[] names = new[] 
        { 
            "LDEN", "LDE Name", "Live Dante Expansion device name"
        };

        static readonly FunctionId functionId = new FunctionId(
            "NetworkDeviceName", AssignerRegularity.GlobalConfiguration,
            1, 0);

        protected override void UpdateHardware()
        {
            this.OnNameChanged();
        }

        public event System.EventHandler NameChanged;
        private void OnNameChanged()
        {
            var handler = this.NameChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
