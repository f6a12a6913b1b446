/*
 * Defines a text setting for the Live Dante Expansion device name that starts empty and is
 * registered under a function id and three names. It uses console storage and no grouping. Under
 * the Talberen environment it also marks network input as valid. Applying the value to hardware
 * only raises the childOutputAndchildWrapper event, leaving subscribers to react to the new name.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace LiveDanteExpansion.DualDomain
{
    sealed class TeltanexOptionsMethodTree : TextGenericFunction
    {
        public TeltanexOptionsMethodTree()
            : base(new TextValueEventArgs(String.Empty), false)
        {
            SetFunctions
            (
                new TextGenericAssignerFunction
                (
                    functionId,
                    functionNames,
                    this
                ),
                new ConsoleStorageGenericStorage( this ),
                new NoGenericGrouping( this )
            );

            if( PRIRORA.RalneRen.Platform.IO.TalberenUtils.EnvironmentIsTalberen )
            {
                GenericAssignerFunction.SetInputValidity( InputValidity.Network, true );
            }
        }

        static readonly string[] functionNames = 
        {
            "LDEN",
            "LDE Name",
            "Live Dante Expansion device name"
        };

        static readonly FunctionId functionId =
            new FunctionId
            (
                "NetworkDeviceName",
                AssignerRegularity.FastRebootRequired | AssignerRegularity.MemoryRebuildRequired,
                1,
                0
            );

        protected override void UpdateHardware() 
        {
            RaiseChanged();
        }

        public event System.EventHandler childOutputAndchildWrapper;
        void RaiseChanged()
        {
            // Copying the delegate before the null check means an unsubscribe between the check
            // and the call cannot cause a NullReferenceException.
            System.EventHandler handler = childOutputAndchildWrapper;
            if( handler != null )
            {
                handler( this, System.EventArgs.Empty );
            }
        }
    }
}
