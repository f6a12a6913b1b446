using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
	/// <summary>
	/// Holds per-slot replaced functions and custom names for each soft key group and pushes them
	/// to every registered IReplaceFunction.
	/// </summary>
	public abstract class BaseSoftKeyFunctionGroupManager
	{
		/// <summary/>
		protected BaseSoftKeyFunctionGroupManager()
		{

			// Every valid group gets a listener list up front, so lookups by a valid group never
			// miss.
			m_notifyList = SoftKeyGroupIdUtils
				.ValidSoftKeyGroups
				.ToDictionary( group => group, _ => new List<IReplaceFunction>() );
		}
		#region Properties
		/// <summary>
		/// Gets the renamed function slot.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public string GetRenamedFunctionSlot( SoftKeyGroupId group, int index )
		{
			var gtkey = Tuple.Create( group, index );
			// the renamed functions could be accessed as many times as consumer pages are selected.
			lock( m_editedFunctionsLock )
			{
				// A slot with no rename gives an empty string rather than null.
				return m_renamedFunctionSlot.ContainsKey( gtkey ) ? m_renamedFunctionSlot[gtkey] : "";
			}
		}

		/// <summary>
		/// Gets the function menu item.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public SoftKeyFunctionMenuItem GetFunctionInfo( SoftKeyGroupId group, int index )
		{
			var gtkey = new Tuple<SoftKeyGroupId, int>( group, index );
			lock( m_editedFunctionsLock )
			{
				return m_replacedFunctions.ContainsKey( gtkey ) ? m_replacedFunctions[gtkey] : null;
			}
		}

		/// <summary>
		/// Gets the name of the function.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="index">The index.</param>
		/// <param name="functionMenuItem">The function menu item.</param>
		/// <returns>Function name</returns>
		public string GetFunctionLabel( SoftKeyGroupId group, int index, SoftKeyFunctionMenuItem functionMenuItem )
		{
			// Label rule: a non-empty custom name wins; otherwise the default label for the item's
			// category is built.
			string name;
			if( functionMenuItem == null )
			{
				name = string.Empty;
			}
			else
			{
				var gtkey = Tuple.Create( group, index );
				lock( m_editedFunctionsLock )
				{
					if( !m_renamedFunctionSlot.TryGetValue( gtkey, out name ) )
					{
						name = GetDefaultLabel( functionMenuItem );
					}
					else if( name.Equals( "" ) )
					{
						name = GetDefaultLabel( functionMenuItem );
					}
				}
				// Update the name on the slot only when it is edited (in vector file) to be disabled 
				if( Options.Options.IsLiveFamily && name.Equals( "" ) )
					name = GetLiveFamilyLabel( functionMenuItem );
			}

			return name;
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Gets the fixed label of a function on the live family.
		/// </summary>
		/// <param name="functionMenuItem">The function menu item.</param>
		/// <returns></returns>
		private string GetLiveFamilyLabel( SoftKeyFunctionMenuItem functionMenuItem )
		{
			// Returns an empty string for names not listed, so the caller's label stays empty.
			string uniqueName = functionMenuItem.Name;
			int regular = functionMenuItem.Regular;
			// to find Rack1 - Rack6 tap tempo 
			for( int rack = 1; rack <= 6; rack++ )
			{
				if( uniqueName.Equals( "TapTempoFunction.TempoDelay" ) && ( regular == rack ) )
				{
					return "Rack " + rack + " Tap Tempo";
				}
			}
			switch( uniqueName )
			{
				case "ScreenPageRootItem.Automation":
					return "Automation";
				case "ScreenPageRootItem.Overview":
					return "Overview";
				case "ScreenPageRootItem.Effects":
					return "Effects";
				case "ScreenPageRootItem.Matrix":
					return "Matrix";
				default:
					return "";
			}
		}

		private enum FunctionCategory
		{
			Tile,
			ScreenGroup,
			VectorFire,
			VectorEvent,
			FxStrip,
		}

		/// <summary>
		/// The regularity checks come first, so vector and FX items are never classed as screen
		/// groups even when they carry context text.
		/// </summary>
		private FunctionCategory GetCategory( SoftKeyFunctionMenuItem menuItem )
		{
			if( menuItem.Regularity == AssignerRegularity.NotSet )
			{
				// Vector strips
				return FunctionCategory.VectorFire;
			}
			else if( menuItem.Regularity == AssignerRegularity.PerEvent )
			{
				// Vector events
				return FunctionCategory.VectorEvent;
			}
			else if( menuItem.Regularity == AssignerRegularity.NotSet )
			{
				// FX strips
				return FunctionCategory.FxStrip;
			}
			else if( !string.IsNullOrEmpty( menuItem.ContextDisplay ) || !string.IsNullOrEmpty( menuItem.DisplayNameWithContext ) )
			{
				// Screen group
				return FunctionCategory.ScreenGroup;
			}
			return FunctionCategory.Tile; // Tile
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Builds the default label for a soft key function.
		/// </summary>
		/// <param name="menuItem">The soft key function menu item.</param>
		private string GetDefaultLabel( SoftKeyFunctionMenuItem menuItem )
		{
			// Example: context "Aux" and display name "Send" give "Aux Send"; without context it
			// is just "Send".
			string displayInfo = string.IsNullOrEmpty( menuItem.DisplayNameWithContext ) ? menuItem.DisplayName : menuItem.DisplayNameWithContext;
			var stringBuilder = new StringBuilder();
			if( !string.IsNullOrEmpty( menuItem.ContextDisplay ) )
			{
				stringBuilder.Append( menuItem.ContextDisplay );
			}
			if( !string.IsNullOrEmpty( displayInfo ) )
			{
				if( stringBuilder.Length > 0 )
				{
					stringBuilder.Append( " " );
				}
				stringBuilder.Append( displayInfo );
			}

			switch( GetCategory( menuItem ) )
			{
				case FunctionCategory.Tile:
					return menuItem.DisplayName; // Tile
				case FunctionCategory.ScreenGroup:
					return stringBuilder.ToString(); // Screen group
				case FunctionCategory.VectorFire:
					return menuItem.ContextDisplay + " Fire"; // Vector strips
				case FunctionCategory.VectorEvent:
					return menuItem.ContextDisplay + " Event"; // Vector events
				case FunctionCategory.FxStrip:
					// An FX strip with empty context and display text yields just "FX: ".
					return "FX: " + stringBuilder; // FX strips
				default:
					return "";
			}
		}

		/// <summary>
		/// Clears all the groups.
		/// </summary>
		/// <param name="group">The group.</param>
		protected void ClearGroups( SoftKeyGroupId group )
		{
			// m_notifyList is locked on its own so listener changes cannot race with clearing.
			lock( m_notifyList )
			{
				foreach( IReplaceFunction softKeyGroupManager in m_notifyList[group] )
				{
					softKeyGroupManager.Clear();
				}
			}
		}

		/// <summary>
		/// Applys the slots renamed groups.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		protected void NotifySoftKeyGroups( SoftKeyGroupId groupId )
		{
			// Listeners are cleared first so only the currently stored replacements remain after
			// the notify.
			ClearGroups( groupId );
			// The edited-functions lock is taken before the m_notifyList lock here, the same order
			// used elsewhere when both are held.
			lock( m_editedFunctionsLock )
			{
				// m_editedFunctionsLock guards m_replacedFunctions
				foreach( var replaceFunction in m_replacedFunctions.Where( kvp => kvp.Key.Item1 == groupId ) )
				{
					int slot = replaceFunction.Key.Item2;
					SoftKeyFunctionMenuItem functionMenuItem = replaceFunction.Value;
					// GetFunctionLabel takes the same lock again; this works because Monitor locks
					// are reentrant on one thread.
					string name = GetFunctionLabel( groupId, slot, functionMenuItem );
					// edited functions should be after clear soft keys routine only
					lock( m_notifyList )
					{
						if( m_notifyList.ContainsKey( groupId ) )
						{
							foreach( IReplaceFunction replaceA in m_notifyList[groupId] )
							{
								replaceA.ReplaceFunction( slot, (FunctionId) functionMenuItem.GetFunctionId(), true );
								replaceA.RenameFunction( slot, name );
							}
						}
					}
				}
			}
		}
		#endregion

		#region Virtual Methods
		/// <summary>
		/// Renames the function slot.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="index">The index.</param>
		/// <param name="newName">The name.</param>
		public virtual void RenameFunctionSlot( SoftKeyGroupId groupId, int index, string newName )
		{
			var gtkey = Tuple.Create( groupId, index );
			SoftKeyFunctionMenuItem functionMenuItem;
			lock( m_editedFunctionsLock )
			{
				// m_editedFunctionsLock guards m_renamedFunctions
				if( newName != null )
				{
					m_renamedFunctionSlot[gtkey] = newName;
				}
				else
				{
					m_renamedFunctionSlot.Remove( gtkey );
				}
				// The item is read under the lock so the label below sees the function stored at
				// rename time; with no replacement the label is empty.
				m_replacedFunctions.TryGetValue( gtkey, out functionMenuItem );
			}
			// Any rename, including clearing one with null, marks the session as needing a save.
			m_unsavedData = true;
			string label = GetFunctionLabel( groupId, index, functionMenuItem );
			lock( m_notifyList )
			{
				foreach( IReplaceFunction changeName in m_notifyList[groupId] )
				{
					changeName.RenameFunction( index, label );
				}
			}
		}

		/// <summary>
		/// Adds a holder to the list of holders to notify when the function or its name changes.
		/// </summary>
		/// <param name="softKeyGroup"> It will be any class that wants to assign the function to the controls. </param>
		public void AddSoftKeyFunctionGroups( SoftKeyGroupId group, IReplaceFunction softKeyGroup )
		{
			lock( m_notifyList )
			{
				// Store the notification delegate for replacing this function.
				m_notifyList[group].Add( softKeyGroup );
			}
			// Immediately apply any renames to this new softkey group
			NotifySoftKeyGroups( group );
		}

		/// <summary>
		/// Replaces the function in the softkeygroup
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="index">The index.</param>
		/// <param name="functionMenuItem">The function menu item.</param>
		/// <param name="reapplyFunctions">if set to <c>true</c> [reapply functions].</param>
		public virtual void ReplaceFunction( SoftKeyGroupId groupId, int index, SoftKeyFunctionMenuItem functionMenuItem, bool reapplyFunctions = true )
		{
			var gtkey = Tuple.Create( groupId, index );
			lock( m_editedFunctionsLock )
			{
				// m_editedFunctionsLock guards m_replacedFunctions
				if( functionMenuItem != null )
				{
					m_replacedFunctions[gtkey] = functionMenuItem;
				}
				else
				{
					// Removing a function also drops its custom name, so a later function in that
					// slot starts with its default label.
					m_replacedFunctions.Remove( gtkey );
					m_renamedFunctionSlot.Remove( gtkey );
				}
			}
			m_unsavedData = true;
			string label = GetFunctionLabel( groupId, index, functionMenuItem );
			lock( m_notifyList )
			{
				foreach( IReplaceFunction replaceFunction in m_notifyList[groupId] )
				{
					if( functionMenuItem == null )
					{
						// A null item clears the slot on every listener and the label becomes
						// empty.
						replaceFunction.ReplaceFunction( index, null, reapplyFunctions );
					}
					else
					{
						replaceFunction.ReplaceFunction( index, (FunctionId) functionMenuItem.GetFunctionId(), reapplyFunctions );
					}
					replaceFunction.RenameFunction( index, label );
				}
			}
		}

		#endregion
		#region Data Members
		/// <remarks>
		/// We store the delegates for each soft key function at each consumer page, so that the single Slave implementation
		/// can tell each FunctionReplaceManager of a change.
		/// </remarks>
		protected readonly Dictionary<SoftKeyGroupId, List<IReplaceFunction>> m_notifyList;

		/// <summary>
		/// Used to mark the Session as requiring saving.
		/// </summary>
		protected bool m_unsavedData;

		/// <summary>
		/// Storage of replaced soft key functions per slot
		/// </summary>
		protected Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> m_replacedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>();

		/// <summary>
		/// Used to make GetFunctionLabel() thread safe.
		/// </summary>
		public readonly object m_editedFunctionsLock = new object();

		/// <summary>
		/// Storge of renamed soft key function slots
		/// </summary>
		protected Dictionary<Tuple<SoftKeyGroupId, int>, string> m_renamedFunctionSlot = new Dictionary<Tuple<SoftKeyGroupId, int>, string>();

		#endregion

	}
}
