/*
 * Represents one band whose gain and on/off state are held as two child functions. The constructor
 * builds a PageDesigner named with a "Gain" suffix and a QueueHelper named with a "BandIsActive"
 * suffix, both at index lockCache+1. Each child is kept in a field and registered with the
 * supplied ClientToken. The other methods work only through these children: CleanOutline reads the
 * gain, AttachComponent forwards to it, CheckGroup switches the band on, and ClearImage switches
 * it off and zeroes the gain.
 */
using PRIRORA;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System;

namespace AudioServer
{
    class ClientResolver : TemplateScope
    {
        private readonly PageDesigner lockCache;
        private readonly QueueHelper lastLog;

        #region Public Methods

        public ClientResolver(int lockCache, ClientToken lastLog,
            AssignerRegularity userDataMap, int parentPath,
            string currentTimer, string pathAvailable, double userDataHeader,
            List<AssemblyResolver> previousName, List<QueueSite> managerSet)
            : base(lockCache, lastLog, userDataMap, parentPath,
                    currentTimer, pathAvailable, userDataHeader,
                    previousName, 0.0,0.0,1.0,1.0,
                    false,false,false,false,false,false,false, 
                    managerSet)
        {
            // In this constructor the parameter lastLog (the ClientToken) hides the field of the
            // same name, so the field is reached as this.lastLog. Each child is assigned to its
            // field inside the StoreFunction call.
            lastLog.StoreFunction(
                this.lockCache = new PageDesigner(currentTimer + "Gain",
                        userDataMap,parentPath,lockCache+1,pathAvailable,
                        this,lastLog.AutoSection));
                
            lastLog.StoreFunction(
                this.lastLog = new QueueHelper(currentTimer + "BandIsActive",
                        userDataMap,parentPath,lockCache+1,lockCache,
                        this));
        }
        #endregion Public Methods
        #region Override Methods

        public override double CleanOutline()
        {
            // The null check covers any call made before the constructor body has assigned the
            // gain child. In that case the base result is returned.
            if (lockCache != null)
                return lockCache.CurrentRealValue.RealValue;
            else
                return base.CleanOutline();
        }
        #endregion Override Methods
        #region Public Methods

        public void AttachComponent(double lockCache, double lastLog)
        {
            // The two values are passed through unchanged to the gain child, and nothing is
            // checked here.
            this.lockCache.ExitContext(lockCache, lastLog);

            return;
        }
        #endregion Public Methods
        #region Public Methods

        public void CheckGroup()
        {
            // The value is set only when it differs, so no update is raised if the band is already
            // active.
            if (!lastLog.CurrentBoolValue.BoolValue)
                lastLog.SetValue(
                    BoolValueEventArgs.True, false, FunctionNewValueOrigin.UserControl);
                    
            return;
        }

        public void ClearImage()
        {
            if (lastLog.CurrentBoolValue.BoolValue)
                lastLog.SetValue(
                    BoolValueEventArgs.False, false, FunctionNewValueOrigin.UserControl);

            // Each child is written only when its value differs. A band at gain 3.5 that is active
            // ends up inactive with gain 0.0. A band that is already off at 0.0 gets no SetValue
            // call at all.
            var debugPort = lockCache.CurrentRealValue.RealValue;
            if (!debugPort.Equals(0))
                lockCache.SetValue(
                    new RealValueEventArgs(0.0), false, 
                        FunctionNewValueOrigin.UserControl);

            return;
        }
        #endregion Public Methods
    }
}
