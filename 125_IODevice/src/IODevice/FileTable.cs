namespace PRIRORA.IODevice
{
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The FIle-table class.
    /// </summary>
    public class FileTable : PluginOptions
    {
        /// <summary>
        /// Guards only the lazy creation of the layout reader; no other field is read or written
        /// under this lock.
        /// </summary>
        private readonly object syncRoot = new object();

        private readonly Io io;

        private readonly Component[] components;

        /// <summary>
        /// Stays null until ExtractVector runs and is set back to null on dispose; readers copy it
        /// to a local first and treat null as empty.
        /// </summary>
        private DeploymentManager[] actualValues;

        private ResourceLayoutPaneSite layoutReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="IODevice.FileTable"/> class
        /// that contains the specified file associated information.
        /// </summary>
        /// <param name="io">The device I/O the parameter information belongs to.</param>
        /// <param name="components">
        /// The device I/O components that this instance is associated with.
        /// </param>
        public FileTable(Io io, params Component[] components)
        {
            this.io = io;
            this.components = components;
        }

        /// <summary>
        /// Gets the device I/O the parameter information belongs to.
        /// </summary>
        /// <value>The device I/O.</value>
        public Io ChangeCondition
        {
            get { return this.io; }
        }

        /// <summary>
        /// Gets the device I/O components the parameter information belongs to.
        /// </summary>
        /// <value>The device I/O components.</value>
        public IEnumerable<Component> FormatAction
        {
            get { return this.components; }
        }

        /// <summary>
        /// Gets the parameter information that this instance contains.
        /// </summary>
        /// <value>A collection of parameter information.</value>
        public IEnumerable<Domain> ProcessAddin
        {
            get
            {
                // The I/O always comes first, followed by its components in constructor order.
                yield return this.io;
                foreach (var slot in this.components)
                    yield return slot;
                yield break;
            }
        }

        /// <summary>
        /// Gets a sequence of device I/O parameters encapsulated in this context that contain actual values.
        /// </summary>
        /// <value>A collection of device I/O parameters that contain actual values.</value>
        public IEnumerable<DeploymentManager> ClearCondition
        {
            get
            {
                // Copied to a local so a concurrent dispose that clears the field cannot turn the
                // null check and the return into two different arrays.
                var values = this.actualValues;
                return values == null ? Enumerable.Empty<DeploymentManager>() : values;
            }
        }

        /// <summary>
        /// Gets the device I/O information context.
        /// </summary>
        /// <value>> The device I/O information context.</value>
        public Domain AllocatePage
        {
            // With exactly one component the parameters belong to that component; with zero or
            // several they belong to the I/O itself.
            get { return this.components.Length == 1 ? this.components[0] : (Domain)this.io; }
        }

        /// <summary>
        /// Gets the <see cref="ResourceLayoutPaneSite">vector layout</see> reader for the layout data included in this context.
        /// </summary>
        /// <value>The layout reader for the layout data included in this context.</value>
        public ResourceLayoutPaneSite HideStore
        {
            get
            {
                // Created once on first access; later calls return the same instance.
                lock (this.syncRoot)
                    return this.layoutReader ?? (this.layoutReader = new ResourceLayoutPaneSite());
            }
        }

        /// <summary>
        /// Assigns the given device I/O parameters to be wrapped in this context.
        /// </summary>
        /// <param name="actualValues">The device I/O parameters to be wrapped in the context.</param>
        public void ExtractVector(DeploymentManager[] actualValues)
        {
            // The array is stored before the loop, so if UpdateNode throws partway the context
            // still holds the new values but nothing has been associated yet.
            this.actualValues = actualValues;
            // A null array throws here, after the field has already been overwritten.
            foreach (var actualValue in this.actualValues)
                actualValue.UpdateNode();
            // Runs after every value has been updated, so each NetParameter is read in its updated
            // state.
            var parameters = this.actualValues.Select(GetNetParameter).RebuildNode().ToArray();

            // Goes to the component or the I/O depending on AllocatePage, so the component count
            // decides where the parameters land.
            this.AllocatePage.AssociateParameters(parameters);
        }

        /// <summary>
        /// Assigns the given device I/O parameters to be wrapped in this context.
        /// </summary>
        /// <param name="actualValues">The device I/O parameters to be wrapped in the context.</param>
        public void SplitDialog(DeploymentManager[] actualValues)
        {
            this.ExtractVector(actualValues);
        }

        /// <summary>
        /// Returns the IO information this instance represents as a <see cref="T:System.String"/> that is suitable for debugging.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that is suitable for debugging and 
        /// contains the IO information the current instance represents.
        /// </returns>
        public override string ToString()
        {
            var io = this.ChangeCondition;
            var components = this.FormatAction;
            if (io == null || components == null)
                return "Detached device I/O";
            var values = this.actualValues;
            return string.Format(
                "{0} \"{1}\" [Components: {2}] [Parameters: {3}]",
                io.IOStyle,
                io.Name,
                components.Select(GetName).DetachMenu(),
                values == null ? 0 : values.Length);
        }

        /// <summary>
        /// Disposes all charge values contained in this context and
        /// releases all used memory resources and event handlers.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether the managed state should be disposed as well
        /// as the unmanaged.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping all subscribers first stops handlers from running against values
                    // that are being disposed.
                    this.lastPath = null;
                    var texts = this.actualValues;
                    if (texts != null)
                    {
                        foreach (var text in texts)
                            text.Dispose();
                        this.actualValues = null;
                    }

                    // Parameters are cleared on the I/O and on every component regardless of which
                    // one received them, because AllocatePage may have chosen either.
                    this.ChangeCondition.ClearParameters();
                    foreach (var component in this.FormatAction)
                        component.ClearParameters();
                }
            }
            finally
            {
                // Runs even if disposing a value or clearing parameters throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Indicates that the values of any device vector parameter in this context has changed.
        /// </summary>
        public event EventHandler<FormEditor> lastPath;

        /// <summary>
        /// Throws the device vector value changed event.
        /// </summary>
        /// <param name="args">The event data; its settings index is set from the device I/O index.</param>
        public void DisconnectCondition(FormEditor args)
        {
            // The settings index is zero-based while the I/O index is one-based; for example, I/O
            // index 3 gives settings index 2.
            args.SettingsIndex = this.ChangeCondition.Index - 1;
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate being invoked.
            var handler = this.lastPath;
            if (handler != null)
                handler(this, args);
        }

        private static Parameter GetNetParameter(DeploymentManager actualValue)
        {
            return actualValue.NetParameter;
        }

        private static string GetName(Component component)
        {
            return component.Name;
        }
    }
}
