/*
 * Abstract Updater that passes its VersionDataCache to the base and throws NotSupportedException
 * when VersionedComponentType is read.
 */
namespace UIFramework.Assigner
{
	internal abstract class SelectionAttributeConditionInfo : PRIRORA.UIFramework.Assigner.Versioning.Updater
	{
		protected SelectionAttributeConditionInfo(PRIRORA.UIFramework.Assigner.Versioning.VersionDataCache activeManager)
			: base(activeManager)
		{ }

		public override System.Type VersionedComponentType => throw new System.NotSupportedException();
	}
}
