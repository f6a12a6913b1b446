/*
 * Builds display names by splitting the item name at its first dot, while the UI name stays the
 * whole item name.
 */
#region Using Directives

using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using System;

#endregion // Using Directives

namespace PRIRORA.AudioServer.Presets
{
	public class FullDisplayNameCreator : DisplayNameCreator
	{
		public FullDisplayNameCreator()
			: base()
		{
		}
		public override void MakeDisplayName(DirItem di)
		{
			this.SetNameAndExtension(di, di.ItemName.IndexOf('.'));
			di.UIName = di.ItemName;
		}
	}
}
