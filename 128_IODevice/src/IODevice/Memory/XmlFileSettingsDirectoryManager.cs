namespace PRIRORA.IODevice.Memory
{
	using System;
	using PRIRORA.IODevice.Memory;

	/// <summary>
	/// Xml File Settings Directory Manager
	/// </summary>
	internal abstract class XmlFileSettingsDirectoryManager : IReadsMemory
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFileSettingsDirectoryManager"/>
		/// class.
		/// </summary>
		protected XmlFileSettingsDirectoryManager()
		{
		}

		public bool ConvertStringToWords(string theString, ushort maxWords, PRIRORA.IODevice.StringWriteStyles styles, out ushort[] result)
		{
			// Conversion always fails with a null result, so callers must check the returned flag
			// before using the words.
			result = null;
			return false;
		}

		public string ConvertWordsToString(ushort[] words) => string.Empty;

		public abstract ushort ReadMemory(uint address);
		public abstract ushort ReadId(uint address);

		/// <summary>
		/// Bulk and string reads return an empty array or empty string whatever the address or
		/// length, even for zero.
		/// </summary>
		public ushort[] ReadMemory(uint address, uint length) => new ushort[0];

		public string ReadMemoryAsString(uint address, uint maxWords) => string.Empty;
	}
}
