/*
 * Holds one recorder's pin number, rehearse-mode flag and name, and raises an event only when one
 * of them actually changes. Rehearse mode depends on the pin: it can only be switched while the
 * pin is non-zero, and setting the pin to zero switches it off. Each instance passes itself to a
 * shared static registry when built and again when disposed. Disposing also disposes the component
 * it was given, whose connected input and output hosts Exit pairs into address pairs.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    public class EmulatorFactoryPaneSite 
        : IDisposable
    {
        bool rehearseMode;

        int pin;

        string name = string.Empty;

        /// <summary>
        /// Static, so every recorder hands itself to the same instance.
        /// </summary>
        private static readonly DirectoryEventArgsPaneSite registry = new DirectoryEventArgsPaneSite();

        private readonly ComponentSetPaneSite component;

        public EmulatorFactoryPaneSite(ComponentSetPaneSite component)
        {
            this.component = component;

            registry.CloseConfig(this);
        }

        ~EmulatorFactoryPaneSite()
        {
            Dispose(false);
        }
        
        public int DisableNode
        {
            get
            {
                return pin;
            }

            set
            {
                if (pin == value)
                {
                    return;
                }

                pin = value;

                // The pin event fires before rehearse mode is cleared: for a pin going from 3 to
                // 0, handlers first see pin 0 while ChangeMethod is still true, and then the
                // rehearse-mode event reports false.
                OnPinChanged();
                
                if (value == 0)
                {
                    SetRehearseMode(false);
                }
            }
        }

        public bool ChangeMethod
        {
            get
            {
                return rehearseMode;
            }

            set
            {
                // With no pin, requests to change rehearse mode are dropped silently, so an
                // unpinned recorder stays out of rehearse mode.
                if (DisableNode == 0)
                {
                    return;
                }

                SetRehearseMode(value);
            }
        }

        private void SetRehearseMode(bool state)
        {
            if (rehearseMode == state)
            {
                return;
            }

            rehearseMode = state;

            OnRehearseModeChanged();
        }

        public SubHost CleanTextFile
        {
            get { return component.IncreaseToolbox; }
        }

        public string UnregisterProcess
        {
            get
            {
                return name;
            }

            set
            {
                if (name == value)
                {
                    return;
                }

                name = value;

                OnNameChanged();
            }
        }

        internal IEnumerable<VectorStackPaneSite> Exit()
        {
            var inputHosts = from host in component.ResolveView
                             where host.IsConnected
                             select host;
            var outputHosts = from host in component.LoadPath
                              where host.IsConnected
                              select host;

            // Zip pairs connected inputs and outputs by position and stops at the shorter
            // sequence; three connected inputs and two connected outputs give two pairs, and the
            // third input is left out.
            return inputHosts.Zip(
                outputHosts,
                (inputValue, outputValue) => new VectorStackPaneSite {Input = inputValue.Address, Output = outputValue.Address});
        }

        public event System.EventHandler<IntValueEventArgs> nameHandle;

        private void OnPinChanged()
        {
            var temp = nameHandle;
            if (temp != null)
            {
                temp(this, new IntValueEventArgs(DisableNode));
            }
        }

        public event EventHandler<BoolValueEventArgs> firstVersion;

        private void OnRehearseModeChanged()
        {
            var temp = firstVersion;
            if (temp != null)
            {
                temp(this, new BoolValueEventArgs(ChangeMethod));
            }
        }

        public event EventHandler nameLength;

        private void OnNameChanged()
        {
            var temp = nameLength;
            if (temp != null)
            {
                temp(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                registry.DisableNode(this);
                nameHandle = null;
                firstVersion = null;
                // The component is disposed along with the recorder, so the caller must not use it
                // afterwards.
                component.Dispose();
            }
        }
    }
}
