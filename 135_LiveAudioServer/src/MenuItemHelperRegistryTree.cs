using System;
using System.Collections.Generic;

using PRIRORA.ConsoleIO.Control;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	using Families = PRIRORA.SolraLor.Parameters.Families;

	internal sealed partial class MenuItemHelperRegistryTree
	{
		/// <summary>
		/// Dictiomary of Console families to Bulk families
		/// </summary>
		private static readonly Dictionary<Families, int>
			urlList =
				new Dictionary<Families, int>()
				{
					{
						Families.OBJECTPROCESSOR8
						, 0
					}, {
						   Families.OBJECTPROCESSOR16
						   , 1
					}
				};

		/// <summary>
		/// Dictionary of parameters which require mapping from a console to bulk family
		/// </summary>
		private static readonly
			Dictionary<PageAttributeRegistryTree,
				PageAttributeRegistryTree[]>
			cancelInitialized
			=
				new
					Dictionary<PageAttributeRegistryTree,
						PageAttributeRegistryTree[]>
					()
					{
						{
							// A console Gain drives both the card gain and the active net IO gain.
							PageAttributeRegistryTree
								.Gain, new[]
								{PageAttributeRegistryTree.Gain,PageAttributeRegistryTree.ActiveNetIoGain}
						},
						{
							// Pad maps to the card pad and the net IO pad.
							PageAttributeRegistryTree.Pad
							, new[]
							{PageAttributeRegistryTree.Pad,PageAttributeRegistryTree.NetIoPad,}
						},
						{
							// The key is a combined flag value; only a parameter equal to that
							// exact combination matches this entry.
							PageAttributeRegistryTree
								.HighSensitivity|PageAttributeRegistryTree.AnalogueMicInputMode,
							new[]
							{
								PageAttributeRegistryTree.HighSensitivity
								,
								PageAttributeRegistryTree
									.NetIoAnalogueMicInputMode
							}
						}
					};

		/// <summary>
		/// Mediates between Console and Bulk families
		/// </summary>
		/// <param name="familyArgs">The console family</param>
		/// <returns>The bulk family</returns>
		private static int
			DetachBookmark(EnumValueEventArgs<Families> familyArgs)
		{
			// Families not in the table map to bulk family 0, the same as OBJECTPROCESSOR8.
			const
				int
					defaultFamily
					=
						0;
			// For example, OBJECTPROCESSOR16 maps to 1, and an unlisted family maps to 0.
			return Utils.AssemblyResolverStubLoader.ConnectWindow(urlList
					, familyArgs.EnumValue, defaultFamily);
		}
	}
}
