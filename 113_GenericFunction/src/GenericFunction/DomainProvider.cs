namespace PRIRORA.GenericFunctionLib
{
	///<summary>Base type for the items passed to PublishClient</summary>
	public abstract class DomainProvider
	{
		protected DomainProvider()
		{
		}
	}
}
