using System;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Returns a bool for a ConnectionContext. Its meaning depends on the callers.
	/// </summary>
	internal delegate bool ProjectLayout(ConnectionContext profile);

	/// <summary>
	/// See http://aspnet.4guysfromrolla.com/articles/032608-1.aspx
	/// </summary>
	public interface XmlFile
	{
		/// <summary>
		/// Read-only. It changes only when UnregisterProcess resets the count.
		/// </summary>
		DateTime LastResetTime
		{
			get;
		}

		// Resets the count, and the last reset time
		void UnregisterProcess();
	}
}
