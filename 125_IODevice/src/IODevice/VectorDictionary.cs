using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Exceptions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines a device record. and provides an API to manage device parameters
    /// </summary>
    public class VectorDictionary : ActivatorQueue
    {
        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="io">Input/output component</param>
        /// <param name="components">Components to associate this device's editors with</param>
        public VectorDictionary(Io io, params Component[] components)
        {
            this.wrapperSet = io;
            this.lineEnabled = components;
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Defines the backing variable for the Io property
        /// </summary>
        private readonly Io wrapperSet;

        /// <summary>
        /// Defines the backing variable for the Components property
        /// </summary>
        private readonly Component[] lineEnabled;

        /// <summary>
        /// Defines the backing variable for the Parameters property
        /// </summary>
        private ServerEditor[] colorMap;

        /// <summary>
        /// Defines a lock for client list access
        /// </summary>
        private readonly Object keywordsMap = new object();


        /// <summary>
        /// Defines the backing variable for the AddressList property
        /// </summary>
        private ClientTypeAspectToken currentAddress;

        #endregion

        #region Device Identification Properties
        /// <summary>
        /// Get input/output component
        /// </summary>
        public Io EditPartition
        {
            get { return wrapperSet; }
        }

        /// <summary>
        /// Get components associated with device
        /// </summary>
        public IEnumerable<Component> CloseServer
        {
            get { return lineEnabled; }
        }

        /// <summary>
        /// Gets all the physical/virtual parameter domains
        /// </summary>
        public IEnumerable<Domain> DeleteControl
        {
            get
            {
                // Physical parameters
                yield return EditPartition;

                // Virtual parameters
                foreach (Component component in lineEnabled)
                {
                    yield return component;
                }
            }
        }

        /// <summary>
        /// Get device parameter editors
        /// </summary>
        public IEnumerable<ServerEditor> OpenConfig
        {
            get
            {
                // Returns an empty sequence before FormatDialog has run or after disposal, never
                // null.
                return colorMap ?? Enumerable.Empty<ServerEditor>();
            }
        }

        /// <summary>
        /// Get the component associated with these parameter editors. If more than one component
        /// is asssociated, return the I/O component
        /// </summary>
        public Domain DisableAssembly
        {
            get
            {
                // A device with exactly one component binds its parameters to that component; zero
                // or several components fall back to the I/O component.
                switch (lineEnabled.Length)
                {
                    case 1:
                        return lineEnabled[0];
                    default:
                        return wrapperSet;
                }
            }
        }
        #endregion
        #region Device Management
        /// <summary>
        /// Get the address list node for this device
        /// </summary>
        public ClientTypeAspectToken GenerateTreeNode
        {
            get
            {
                lock (keywordsMap)
                {
                    // Created on first access under the lock so concurrent readers share one
                    // instance.
                    return currentAddress ?? (currentAddress = new ClientTypeAspectToken());
                }
            }
        }

        /// <summary>
        /// Create new device parameters
        /// </summary>
        /// <param name="value"></param>
        public void FormatDialog(ServerEditor[] value)
        {
            // Each editor must have its view resolved before NetParameter is read in the
            // association call below.
            colorMap = value;

            foreach ( var editor in colorMap )
            {
                editor.ResolveView();
            }

            // Parameters go to whichever domain DisableAssembly picks at this moment.
            DisableAssembly.AssociateParameters(Utils.ClientAspectToken.AttachFile(colorMap.Select(o => o.NetParameter)).ToArray());
        }

        public void EnableDisk(ServerEditor[] value)
        {
            FormatDialog(value);
        }

        /// <summary>
        /// Object disposal handler
        /// </summary>
        /// <param name="disposing"></param>
        override protected void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    /// Release whatever subscriptions the client has
                    fontPosition = null;

                    if (colorMap != null)
                    {
                        foreach (ServerEditor nounParm in colorMap)
                        {
                            nounParm.Dispose();
                        }

                        colorMap = null;
                    }

                    // Parameters are cleared from the I/O component and every component, whichever
                    // one they were bound to.
                    EditPartition.ClearParameters();

                    foreach (var component in CloseServer)
                    {
                        component.ClearParameters();
                    }
                }
            }
            finally
            {
                // The base dispose runs even if an editor's Dispose throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Custom implementation to summarize this object
        /// </summary>
        public override string ToString()
        {
            var io = EditPartition;
            var components = CloseServer;
            var parameters = colorMap;

            // Returned if the device was built with a null I/O or component array.
            if (io == null || components == null)
            {
                return "Detached device I/O";
            }

            return string.Format("{0} \"{1}\" [Components: {2}] [Parameters: {3}]", io.IOStyle, io.Name, components.Select(o => o.Name).ReduceSelection(false), parameters == null ? 0 : parameters.Length);
        }
        #endregion

        #region I/O Events
        /// <summary>
        /// Defines an event to signify that a consumer has published an image
        /// </summary>
        public event EventHandler<ImageType> fontPosition;

        /// <summary>
        /// Invokes the DataPublished event
        /// </summary>
        /// <param name="context">The event's context</param>
        public void UncheckMenu(ImageType context)
        {
            // SettingsIndex is zero-based against a one-based Index, so Index 1 gives 0.
            context.SettingsIndex = EditPartition.Index - 1;

            // Invokes the <<event>> property change event
            EventHandler<ImageType> onPropertyEvent = fontPosition;

            if (null != onPropertyEvent)
            {
                onPropertyEvent(this, context);
            }
        }
        #endregion
    }
}
