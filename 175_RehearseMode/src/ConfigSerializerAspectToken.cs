/*
 * Tracks one recorder's location state, rehearse flag and label, and raises an event on each real
 * change. The constructor passes the instance to a shared static registry, and Dispose passes it
 * back. Rehearse depends on location state: while SaveStub is 0, requests to set ReplaceToolbar
 * are dropped, and setting SaveStub to 0 forces rehearse off. ExtractTextFile pairs the
 * connection's connected inputs with its connected outputs.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    public class ConfigSerializerAspectToken : IDisposable
    {
        private static readonly GroupDesignerAspectToken registry = new GroupDesignerAspectToken();

        private bool rehearseEnabled;
        private int locationState;
        private string label = string.Empty;
        private readonly AspectTokenAspectToken connection;
        
        public ConfigSerializerAspectToken(AspectTokenAspectToken connection)
        {
            this.connection = connection;
            ConfigSerializerAspectToken.registry.SearchComponent(this);
        }

        /// <summary>
        /// Dispose(false) does nothing, so the registry entry and the connection are released only
        /// by an explicit Dispose.
        /// </summary>
        ~ConfigSerializerAspectToken()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// An unchanged value raises nothing; otherwise uriCache fires first, and a new value of 0
        /// then clears rehearse. Example: going from 2 to 0 with rehearse on raises uriCache(0),
        /// then previousHandler(false).
        /// </summary>
        public int SaveStub { get { return this.locationState; } set { if (this.locationState != value) { this.locationState = value; this.OnLocationStateChanged(); if (value == 0) this.SetRehearseEnabled(false); } } }

        public bool ReplaceToolbar
        {
            get
            {
                return this.rehearseEnabled;
            }

            set
            {
                // Requests are dropped while the location state is 0, so rehearse can only be
                // turned on for a recorder with a nonzero state.
                if (this.SaveStub == 0)
                {
                    return;
                }

                this.SetRehearseEnabled(value);
            }
        }

        private void SetRehearseEnabled(bool enabled)
        {
            // Returning early on an equal value limits previousHandler to real changes.
            if (this.rehearseEnabled == enabled)
            {
                return;
            }

            this.rehearseEnabled = enabled;
            this.OnRehearseModeChanged();
        }

        public SubHost ClearPlugin { get { return this.connection.ClearSolution; } }

        public string QuoteStub
        {
            get { return this.label; }
            set { if (this.label != value) { this.label = value; this.OnLabelChanged(); } }
        }

        /// <summary>
        /// Created on first use and shared by all instances; they wrap static methods, so no
        /// instance is captured.
        /// </summary>
        private static Func<Domain, bool> connectedInputFilter;
        private static Func<Domain, bool> connectedOutputFilter;
        private static Func<Domain, Domain, ControlFactoryAspectToken> pairSelector;

        internal IEnumerable<ControlFactoryAspectToken> ExtractTextFile()
        {
            if (connectedInputFilter == null)
            {
                connectedInputFilter = new Func<Domain, bool>(IsInputConnected);
            }

            IEnumerable<Domain> inputs = this.connection.ProcessProcess.Where(connectedInputFilter);

            if (connectedOutputFilter == null)
            {
                connectedOutputFilter = new Func<Domain, bool>(IsOutputConnected);
            }

            IEnumerable<Domain> defaults = this.connection.GenerateOptions.Where(connectedOutputFilter);

            if (pairSelector == null)
            {
                pairSelector = new Func<Domain, Domain, ControlFactoryAspectToken>(CreatePair);
            }

            // Zip pairs inputs and outputs by position and stops at the shorter list, so 3
            // connected inputs and 2 connected outputs give 2 pairs. The result is lazy and
            // rereads the connection each time it is enumerated.
            return inputs.Zip(defaults, pairSelector);
        }

        public event EventHandler<IntValueEventArgs> uriCache;
        private void OnLocationStateChanged()
        {
            var ev = this.uriCache;
            if (ev != null)
            {
                ev(this, new IntValueEventArgs(this.SaveStub));
            }
        }

        public event EventHandler<BoolValueEventArgs> previousHandler;
        private void OnRehearseModeChanged()
        {
            var ev = this.previousHandler;
            if (ev != null)
            {
                ev(this, new BoolValueEventArgs(this.ReplaceToolbar));
            }
        }

        public event EventHandler activePropStore;
        private void OnLabelChanged()
        {
            var ev = this.activePropStore;
            if (ev != null)
            {
                ev(this, System.EventArgs.Empty);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Leaves the registry first, drops the uriCache and previousHandler subscribers,
                // then disposes the connection, which this instance therefore owns.
                ConfigSerializerAspectToken.registry.UncheckRegistry(this);
                this.uriCache = null;
                this.previousHandler = null;
                this.connection.Dispose();
            }
        }

        #endregion

        #region helpers

        private static bool IsInputConnected(Domain input)
        {
            return input.IsConnected;
        }
        private static bool IsOutputConnected(Domain output)
        {
            return output.IsConnected;
        }
        private static ControlFactoryAspectToken CreatePair(Domain input, Domain output)
        {
            return new ControlFactoryAspectToken { Input = input.Address, Output = output.Address };
        }
        #endregion
    }
}
