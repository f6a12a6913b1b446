/*
 * Keeps a registry that maps each DeviceIO channel to the network parameters it exposes, and keeps
 * the ParameterRangeController in step with it. SortStore connects a channel's parameters and
 * DisconnectEditor disconnects them again. One lock covers the dictionary and the controller
 * calls, so the two always change together.
 */
namespace PRIRORA.IODevice.GenericControl
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.UtilsLib;

    #endregion

    internal sealed class MenuTreeDirectoryManager
    {
        #region  Fields  --------------------------------------------------------------------------

        private readonly ParameterRangeController rootLog;

        /// <summary>
        /// Private lock object, separate from the instance, that serialises every registry and
        /// controller change.
        /// </summary>
        private readonly object captionID = new();

        /// <summary>
        /// Holds the parameter set captured at add time, so removal disconnects exactly what was
        /// connected.
        /// </summary>
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> firstAddress = new();


        #endregion 

        #region  Constructors  -------------------------------------------------------------------
        public MenuTreeDirectoryManager(FunctionIdFactory captionID)
        {
            rootLog = new ParameterRangeController(captionID);
        }

        #endregion 

        public void SortStore(DeviceIO captionID)
        {
            // The extraction runs outside the lock. Only the duplicate check and the registration
            // need it.
            ReadOnlyDistinctCollection<Parameter> captionNumber = captionID.ExtractNetParameters();
            lock (this.captionID)
            {
                // Adding a channel twice throws, and the first registration stays unchanged.
                if (firstAddress.ContainsKey(captionID))
                {
                    throw new ArgumentException("Channel has previously been added already.", "channel");
                }
                firstAddress[captionID] = captionNumber;
                rootLog.ConnectParameters(captionID.ParameterisedNetDomain, captionNumber);
            }
        }

        public bool DisconnectEditor(DeviceIO captionID)
        {
            lock (this.captionID)
            {
                // An unknown channel returns false without calling the controller.
                if (!firstAddress.TryGetValue(captionID, out var parameterID))
                {
                    return false;
                }
                rootLog.DisconnectParameters(parameterID);
                firstAddress.Remove(captionID);
            }
            return true;
        }
    }
}
