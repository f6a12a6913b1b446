using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.MeterSlotsLib;


namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Functions that offer a set of bus feed points.
    /// </summary>
    internal interface IFeedPointFunction
    {
        IReadOnlyList<NetworkTypes.BusFeedPoint> ValidFeedPoints { get; }
    }

    internal interface ISourceFeedPointFunction : IFeedPointFunction
    {
        /// <summary>
        /// The default feed point function that this source function mirrors.
        /// </summary>
        BusDefaultFeedPointFunction DefaultFeedPointFunction { get; }

        /// <summary>
        /// Gets this function's equivalent of the curent value of DefaultFeedPointFunction.GetFeedRelativeToFader().
        ///
        /// I.e. whether the assigned bus should get the post-fader signal or not.
        ///
        /// It is, however, a method rather than a property to avoid potential infinite regress in nested built-in/custom functions.
        /// </summary>
        NetworkTypes.BusFeedRelativeToFader GetFeedRelativeToFader();
    }


    public interface IGetsUpdatedOnDspAllocationChanged
    {
        /// <summary>
        /// Called when the DSP allocation changes but the path format stays the same.
        /// </summary>
        void DspAllocationChangedWithoutFormatChange();
    }

    public interface IControlsPathFormat
    {
        /// <summary>
        /// Sets the path's audio format.
        /// </summary>
        void SetFormat(Format format);
    }
}
