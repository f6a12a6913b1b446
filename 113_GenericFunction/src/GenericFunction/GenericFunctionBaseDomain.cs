using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	///<summary>Abstract base for creating a AssignableFunction.</summary>
	public abstract class Directory
	{
		private bool cancelCollection;

		///<returns>False by Default</returns>
		public bool Loading
		{
			get
			{
				return cancelCollection;
			}
			protected set
			{
				cancelCollection = value;
			}
		}

		private int nodeMap;

		///<summary>0 by default</summary>
		public int RecallThreadId
		{
			get
			{
				return nodeMap;
			}
			protected set
			{
				nodeMap = value;
			}
		}
		/// <summary>Do whatever you need your Regularity to do</summary>
		///<param name="queryID">Usually, but not always RealValueEventArgs, check your own code to make sure</param>
		public abstract void EditRegistry( ValueEventArgs queryID );
		///<summary>Do not instantiate directly.  Just inherit from us.</summary>
		protected Directory()
		{
		}
	}

	///<summary>Provides the single Parent Regularity manipulation that all our actions require</summary>
	public abstract class DatabaseTree : Directory
	{
		/// <summary>
		/// Set once in the constructor and never replaced, so ReduceDialog always returns the
		/// constructor argument.
		/// </summary>
		private ComponentContext addressCache;

		///<param name="queryID">Parent AssignableFunction to manipulate</param>
		public DatabaseTree( ComponentContext queryID )
		{
			addressCache = queryID;
		}

		///<summary>The Reference to the deciding ComponentContext, (ex. PluginLayout or GenericAssignerFunction)</summary>
		internal ComponentContext ReduceDialog
		{
			get
			{
				return addressCache;
			}
		}
	}

	///<summary>A Directory that takes no action on EditRegistry</summary>
	public class StoreContext : Directory
	{
		/// <summary>
		/// The argument is ignored and nothing is stored.
		/// </summary>
		public StoreContext( ComponentContext queryID )
		{
		}

		public override void EditRegistry( ValueEventArgs queryID )
		{
		}
	}
}
