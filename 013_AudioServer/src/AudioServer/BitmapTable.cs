#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using Path = PRIRORA.AudioServer.PathLib.Path;

#endregion

namespace AudioServer
{
    /// <summary>
    ///  <para>Meter assigner function controller that allocates a sample meter
    ///  while it is active and can provide a group-aware meter assigner function.</para>
    /// </summary>
    internal class BitmapTable : BitmapSettings, MemoryQueue
    {
        #region Base Class Overrides

        /// <summary>
        ///  Optimised getter for the number of output meters controlled by this object, which is 0.
        /// </summary>
        public override int NumOutputs { get { return 0; } }

        #endregion

        #region Private Fields

        /// <summary>
        ///  The group-aware meter assigner function, if one was created.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction groupAwareMeterAssignerFunction;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Create and initialise the controller.
        /// </summary>
        /// <param name="regularity">
        ///  The assigner regularity.
        /// </param>
        /// <param name="number">
        ///  The function number.
        /// </param>
        public BitmapTable(AssignerRegularity regularity, int number)
            : base(regularity, number, AutoSection.Metering, LedColourType.White)
        {
            // Called by both constructors, since the four-argument overload chains to this one.
            AddGroupAwareFunction();
        }

        /// <summary>
        ///  Overload constructor that also adds a group-aware meter assigner function.
        /// </summary>
        /// <param name="id">The base id of the meter function.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="number">The function number.</param>
        /// <param name="formatBehaviour">The meter format behaviour.</param>
        public BitmapTable(
            string id,
            AssignerRegularity regularity,
            int number,
            MeterFormatBehaviour formatBehaviour)
            : this(regularity, number)
        {
            // Add a group-aware meter assigner function
            GroupAwareMeterAssignerFunction by =
                groupAwareMeterAssignerFunction =
                    new AudioBlockGroupAwareMeterAssignerFunction(
                        id + "Meter",
                        regularity,
                        number,
                        0,
                        this,
                        formatBehaviour,
                        0,
                        DisplayAs.DisplayAsMeter);

            // Registers the function with the controller so it takes part in assignment.
            StoreAssignerFunction(by);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Convenience property for accessing the allocated sample meter
        /// as the right type
        /// </summary>
        private SampleMeter ExtractProject
        {
            set
            {
                messageList = value;
            }
            get
            {
                return messageList as SampleMeter;
            }
        }

        #endregion

        #region Base Class Overridable Implementation
        /// <summary>
        /// Setups the hardware after the status of generic function is changed.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // A sample meter is allocated only while active and is held under the same lock
                // the release path uses.
                ExtractProject = DspEngine.AddCommand.SampleMeters.Allocate();
            }
        }

        /// <summary>
        /// Breakdown hardware when the status of generic function is changed.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // Freed only if allocation succeeded, then cleared so a second release cannot free
                // it twice.
                if (ExtractProject != null)
                {
                    DspEngine.AddCommand.SampleMeters.Free(ExtractProject);
                }

                ExtractProject = null;
            }
        }

        #endregion

        #region PackageStack Implementation

        /// <summary>
        /// Updates the meter source info of the group-aware meter assigner function.
        /// </summary>
        void MemoryQueue.RemoveIcon()
        {
            // Null when the two-argument constructor was used, so there is nothing to update in
            // that case.
            if (groupAwareMeterAssignerFunction != null)
            {
                groupAwareMeterAssignerFunction.UpdateMeterSourceInfo();
            }
        }
        #endregion
    }
}
