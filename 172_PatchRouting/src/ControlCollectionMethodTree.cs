using System;
using System.Collections.Generic;

namespace PatchRouting
{
	/// <summary>
	/// Map version number to rowDataConverter.
	/// </summary>
	internal static class ControlCollectionMethodTree
	{
		/// <summary>
		/// Only the current version has a converter, so files of any other version get none.
		/// </summary>
		private static readonly Dictionary<Version, IconConverterMethodTree> Converters;

		static ControlCollectionMethodTree()
		{
			Converters = new Dictionary<Version, IconConverterMethodTree>();
			Converters.Add(BitmapTypeMethodTree.CurrentVersion, new IconConverterMethodTree());
		}

		/// <summary>
		/// Get a rowDataConverter for a given version number.
		/// </summary>
		/// <param name="version">Version of CSV file for which to obtain rowDataConverter.</param>
		/// <returns>Suitable rowDataConverter; null, if one is not available</returns>
		internal static IconConverterMethodTree GetConverter(Version version)
		{
			if (Converters.TryGetValue(version, out var converter))
			{
				return converter;
			}
			return null;
		}
	}
}
