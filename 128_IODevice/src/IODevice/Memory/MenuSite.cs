using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    [PublicAPI]
    public interface MenuSite
	{
		/// <summary>
		/// Start address of the range.
		/// </summary>
		uint FormatCondition { get; } // in words
		/// <summary>
		/// Length of the range.
		/// </summary>
		ushort BatchBuildTemplate { get; } // in words
	}
}
