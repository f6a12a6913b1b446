using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.SolraLor;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.GpiIO;


namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Interface used to define Gpi/o race functionality - primarily this is exported via MEF
    /// not something you should generally access directly
    /// </summary>
    public interface IGpioPort
    {
        /// <summary>
        /// Descriptor of the interface - never use 0 since it is reserved
        /// </summary>
        int Uid { get; }
        
        /// <summary>
        /// Accesses the GPO output
        /// </summary>
        OutputDriverBase Output { get; }

        /// <summary>
        /// Fired when GPI inputs have changed
        /// </summary>
        event EventHandler<GpiStatesEventArgs> ReceivedInput;

        /// <summary>
        /// Fired when the GPO outputs have changed
        /// </summary>
        event EventHandler<GpoStatesEventArgs> TransmittedOutput;


    }


    /// <summary>
    /// A routing source that exposes its current GPIO states and announces when they change.
    /// </summary>
    public interface IGpiSource : ITriggerSelriFen<GpiInputEventArgs>, IIndexed<int>
    {
        /// <summary>
        /// Current states of every relay on the source, numbered from 1.
        /// </summary>
        GpioCollection States { get; }
        event EventHandler<GpiStatesEventArgs> StatesChanged;
    }

    /// <summary>
    /// This interface represents a sink of a trigger or signal (or data).  It extends the the ITriggerSignalDest interface
    /// since it can respond to hardware activity.  We will use the object that
    /// implements this interface as the 'destination end of a trigger' bu other objects
    /// </summary>
    public interface IGpiDest : ITriggerSignalDest<IGpiSource, GpiInputEventArgs>, IIndexed<int>
    {

        /// <summary>
        /// Retrieves the current states for the driver 
        /// </summary>
        GpioCollection States { get; }

        /// <summary>
        /// Signals a change in the GPIO states
        /// </summary>
        event EventHandler<GpoStatesEventArgs> StatesChanged;

        /// <summary>
        /// Signals GPIO ACTIVITY
        /// </summary>
        event EventHandler<GpiInputEventArgs> DetectedActivity;
    }
}
