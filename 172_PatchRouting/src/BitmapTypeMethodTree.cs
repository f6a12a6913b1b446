using System;

namespace PatchRouting
{
	/// <summary>
	/// Version management of the CSV patch data.
	/// </summary>
	internal static class BitmapTypeMethodTree
	{
		private const int MajorVersion = 1;

		private const int MinorVersion = 0;

		private const int BuildVersion = 0;

		public const string InformationSection = "Information";

		public const string PatchDataSection = "PatchData";

		/// <summary>
		/// The revision part is fixed at 0.
		/// </summary>
		private static readonly Version Version = new Version(MajorVersion, MinorVersion, BuildVersion, 0);

		public static Version CurrentVersion => Version;
	}
}
