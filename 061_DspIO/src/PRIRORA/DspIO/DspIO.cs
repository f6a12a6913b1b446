namespace PRIRORA.DspIO { using RoutingEngine.IO; 
    /// <summary> DSP input that can be the destination subsystem of a route. </summary>
    public interface IDspDest : IRoutable, IIndexed<int>, IHasLegs { 
        /// <summary>
        /// Connects one leg of this input to the given input slot; the result reports whether the
        /// route was made.
        /// </summary>
        bool MakeInputRoute(int inputSlot, int leg = 0); 
        /// <summary>
        /// Removes the route on one leg; leg zero is the default when a subsystem has a single leg.
        /// </summary>
        bool ClearInputRoute(int leg = 0); 
    }/// <summary> DSP output that can be the source subsystem of a route. </summary>
    /// <summary>
    /// Exposes the output slot per leg and raises an event when it changes, so routes can follow
    /// the new slot.
    /// </summary>
    public interface IDspSource : IRoutable, IIndexed<int>, IHasLegs { 
        /// <summary>
        /// Returns false when the leg has no output slot to report.
        /// </summary>
        bool GetDspOutputSlot(out int outputSlot, int leg = 0);
        event System.EventHandler<DspSlotEventArgs> OutputSlotChanged; 
    }/// <summary> Implemented by a DSP subsystem that indexes its inputs and outputs. </summary>
    /// <summary>
    /// The start index and count choose a contiguous range of the subsystem's inputs or outputs.
    /// </summary>
    public interface IHasIndexedIO { 
        /// <summary> Get a range of <see cref="CoreInput"/> objects that are indexed by the DSP subsystem. </summary>
        CoreInput[] GetIndexedInputs(int startIndex, int count); 
        /// <summary> Get a range of <see cref="CoreOutput"/> objects that are indexed by the DSP subsystem. </summary>
		CoreOutput[] GetIndexedOutputs(int startIndex, int count); 
	}
}
