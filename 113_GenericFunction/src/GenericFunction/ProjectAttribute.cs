using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	///<summary>A ComponentContext that deals in Strings</summary>
	public abstract class ProjectAttribute : ComponentContext
	{
		protected ProjectAttribute( TextValueEventArgs queryID )
			: base( queryID )
		{
		}

		//We're casting, this could throw an exception
		public TextValueEventArgs OrderEditor
		{
			get
			{
				// Throws InvalidCastException if CurrentValue is not a TextValueEventArgs.
				return ( TextValueEventArgs )CurrentValue; //Cast should be good.
			}
		}
	}
}
