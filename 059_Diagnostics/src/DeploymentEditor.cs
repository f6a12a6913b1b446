using System;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Profiling data that can be reset.
	/// </summary>
	public interface DeploymentEditor
	{
		/// <summary>
		/// Gets when <see cref="AllocateXmlFile"/> was last called,
		/// i.e. when the profiling data was last reset.
		/// </summary>
		DateTime LastResetTime { get; }

		/// <summary>
		/// Resets the profiling data.
		/// </summary>
		void AllocateXmlFile();
	}
}
