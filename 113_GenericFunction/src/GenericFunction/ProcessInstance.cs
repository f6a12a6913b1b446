using System.Linq;
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>
	/// Group member that registers itself with its DeviceContext during construction.
	/// </summary>
	public abstract class ToolboxStack : DomainContext
	{
		readonly DeviceContext addressAvailable;

		protected ToolboxStack( DeviceContext queryID, BoolValueEventArgs activeFont )
			: base( activeFont )
		{
			addressAvailable = queryID;
			addressAvailable.ExitXmlFile( this );
		}

		void BatchBuildConfig()
		{
		}
		///<summary>Applies the value only when the group allows it</summary>
		internal override void DetachAssembly( ValueEventArgs queryID )
		{
			bool activeFont;
			var sessionCache = ( BoolValueEventArgs )queryID;

			var corePane = GenericGrouping as PluginLayout;
			// A PluginLayout parent with outline members and TestDockingPane unset applies the
			// value directly, bypassing the group.
			if ( corePane != null && corePane.UnregisterOutline().Any() && !corePane.TestDockingPane )
			{
				activeFont = true;
			}else {
				//Let the group decide
				addressAvailable.UncheckRegistry( this, sessionCache.BoolValue, out activeFont );
			}

			// The base stores the value only when this step or the group allows it.
			if ( activeFont )
			{
				//Set the storage
				base.DetachAssembly( queryID );
			}
		}
	}

	///<summary>This class enforces that only one member of the group is checked at a time.</summary>
	public class DeviceContext
	{
		bool activeFont;
		ToolboxStack sessionCache;

		readonly System.Collections.Generic.List<ToolboxStack> queryID =
			new System.Collections.Generic.List<ToolboxStack>();

		///<summary>Set once a current member has been selected through SearchComponent</summary>
		bool uriHandle;
		public DeviceContext()
		{
			uriHandle = false;
		}

		///<summary>Members of the group</summary>
		public System.Collections.Generic.IEnumerable<ToolboxStack> BatchBuildTemplate
		{
			get
			{
				return queryID;
			}
		}

		void SortPlugin()
		{
		}

		public void UncheckAction()
		{
			//Set the value
			uriHandle = true;
		}

		///<summary>Adds a member to the group</summary>
		public void ExitXmlFile( ToolboxStack queryID )
		{
			this.queryID.Add( queryID );
		}

		///<param name="queryID">The current member</param>
		public void SearchComponent( ToolboxStack queryID )
		{
			sessionCache = queryID;
			UncheckAction();
		}

		/// <summary>Returns True to fire the events and cascade the action</summary>
		/// <param name="queryID">Source Object</param>
		/// <param name="activeFont">The value being set on the source</param>
		/// <param name="sessionCache">Whether the value should be applied</param>
		internal void UncheckRegistry( ToolboxStack queryID, bool activeFont, out bool sessionCache )
		{
			EditorToken newContext = new EditorToken();
			newContext.queryID = queryID;

			//A change is already in progress
			if ( this.activeFont )
			{
				if ( activeFont )
				{
					sessionCache = false;
				} else
				{
					sessionCache = true;
				}
			} else
			{
				this.activeFont = true;

				if ( activeFont )
				{
					//Uncheck every other checked member
					foreach ( var i in this.queryID )
					{
						if ( ReferenceEquals( i, newContext.queryID ) || !i.CleanAspect.BoolValue )
						{
							continue;
						}
						i.SortDatabase( BoolValueEventArgs.False, true );
					}
					sessionCache = true;
					// The guard is cleared only after every other member has been unchecked.
					this.activeFont = false;
				}else
				{
					// Unchecking is refused unless a current member exists and the source is not
					// it, so the current member cannot be unchecked directly.
					if ( uriHandle && !ReferenceEquals( newContext.queryID, this.sessionCache ) )
					{
						this.activeFont = false;

						if ( this.sessionCache != null )
						{
							//Recheck the current member if no other one is checked
							if ( !this.queryID.Any( newContext.AttachFile ) )
							{
								this.sessionCache.SortDatabase( BoolValueEventArgs.True, true );
							}
						}
						sessionCache = true;
					}else
					{
						sessionCache = false;
						this.activeFont = false;
					}
				}
			}
		}

		sealed class EditorToken
		{
			///<summary>The member to exclude</summary>
			public ToolboxStack queryID;

			/// <summary>True for any other member that is checked</summary>
			public bool AttachFile( ToolboxStack queryID )
			{
				// Reference comparison excludes only that exact instance, even if another member
				// compares equal.
				return !ReferenceEquals( queryID, this.queryID ) && queryID.CleanAspect.BoolValue;
			}
		}
	}
}
