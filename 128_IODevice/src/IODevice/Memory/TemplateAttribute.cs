using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Helper methods for device detection
	/// </summary>
	public static class TemplateAttribute
	{
		/// <summary>
		/// Finds the first builder that can build a device from a device at a particular address in device memory
		/// </summary>
		/// <param name="childHandler">Memory mapped devices to search through</param>
		/// <param name="sessionPosition">Address/position of a device in device memory</param>
		/// <returns>The builder that can build the device at the address specified or null if no match was found</returns>
		public static BuilderDesigner LoadMenuItem( this IEnumerable<TeltanexToken> childHandler, int sessionPosition, int idInstance )
		{
			// An address can hold several devices; only builders that also accept idInstance are
			// taken, and the first match wins.
			var sessionPosition1 = childHandler.Where( control => control.AllocatePath == sessionPosition );
			var idInstance1 = sessionPosition1.OfType<BuilderDesigner>();
			var userDataAvailable = idInstance1.FirstOrDefault( builder => builder.CleanDirectory( (uint)idInstance ) );

			return userDataAvailable;
		}
	}
}
