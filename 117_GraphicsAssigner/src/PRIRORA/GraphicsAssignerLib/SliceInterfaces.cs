using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using GraphicsAssigner;

namespace PRIRORA.GraphicsAssignerLib
{
	/// <summary>
	/// Interface for a GUI layer, which is a representation of a bus page layer.
	/// </summary>
	public interface IAssignerLayer
	{
		bool GetRegular(int index, out int regular, out AssignerRegularity regularity);
		/// <summary>
		/// Like GetRegular, but also reports whether the element is spilled or locked; the return
		/// value signals whether the index held an element.
		/// </summary>
		bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag);

		/// <summary>
		/// Return number of regulars, filling the layer or not, in the bus page layer element
		/// </summary>
		int GetNumberOfRegulars();

		/// <summary>
		/// Returns false when the layer holds no regular, leaving the out values meaningless.
		/// </summary>
		bool GetLastRegular(out int regular, out AssignerRegularity regularity);

		/// <summary>
		/// The first argument is the position to start searching from.
		/// </summary>
		int IndexOfRegular(int index, int regular, AssignerRegularity regularity);

		/// <summary>
		/// Return the number of function indexes in this layer.
		/// </summary>
		int GetNumberOfFunctionIndexes();

		#region events

		event LayerChangeDelegate OnLayerChanged;
		event ResetStartIndexDelegate OnResetStartIndex;
		event SetStartIndexDelegate OnSetStartIndex;

		#endregion events
	}

	/// <summary>
	/// An interface implemented for classes representing paging.
	/// </summary>
	public interface IPagingFunction
	{
		/// <summary>
		/// A method to register a BusPageFunctionGroup.
		/// </summary>
		void RegisterGroup(BusPageFunctionGroup group);

		/// <summary>
		/// Identifies the paging function as text.
		/// </summary>
		string IdString();
	}
}
