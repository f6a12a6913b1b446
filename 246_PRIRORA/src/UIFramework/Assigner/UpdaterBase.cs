/*
 * Abstract Updater base that passes its VersionDataCache to the base constructor; reading
 * VersionedComponentType always throws NotSupportedException.
 */
using System;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
	internal abstract class UpdaterBase : Updater
	{
		protected UpdaterBase(VersionDataCache cache) : base(cache)
		{}

		public override Type VersionedComponentType
			=> throw new NotSupportedException();
	}
}
