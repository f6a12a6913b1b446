using PRIRORA.UtilsLib;
using Encoding = System.Text.Encoding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.EventManagement;

namespace EventManagement
{
	/// <summary>
	/// Manages a bounded list of event modules.
	/// </summary>
	internal class BookmarkStream<nextHandler, reasonSet> : IEnumerable<reasonSet>
		where reasonSet : EventModule<nextHandler>
	{
		/// <summary>
		/// Held only to be returned through the private getter; it is never incremented, so every
		/// module created here gets the same value.
		/// </summary>
		private int m_firstRoutingId;
		private readonly int m_maxModules;
		private readonly List<reasonSet> m_modules = new List<reasonSet>();
		private readonly ReaderWriterLockSlim m_moduleLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="maxModules">The maximum number of modules to allow.</param>
		internal BookmarkStream(int maxModules)
		{
			m_maxModules = maxModules;
		}

		/// <summary>
		/// Gets or sets the routing ID passed to newly created modules.
		/// </summary>
		internal int RoutingId
		{
			private get { return m_firstRoutingId; }
			set { m_firstRoutingId = value; }
		}

		/// <summary>
		/// Indicates whether more modules can be added.
		/// </summary>
		internal bool NavigateLine
		{
			// True while the count is below the cap. With a cap of 8 and 8 modules, SaveStore adds
			// nothing and returns null.
			get { return m_modules.Count < m_maxModules; }
		}

		/// <summary>
		/// Gets the module at the specified index.
		/// </summary>
		/// <param name="index">The index of the module.</param>
		/// <returns>The module object or null if not found.</returns>
		internal reasonSet CheckSelection(Int32 index)
		{
			using (m_moduleLock.Read("ModuleAtIndex"))
			{
				// An out-of-range index gives null instead of throwing.
				return (index < 0 || index >= m_modules.Count) ? null : m_modules[index];
			}
		}

		/// <summary>
		/// Gets the first unused routing ID, starting at 1.
		/// </summary>
		/// <returns>The first unused routing ID.</returns>
		internal Int32 ListPane()
		{
			// Counts up from 1 and stops at the first ID no module holds. With IDs 1, 2 and 4 in
			// use, this returns 3.
			UInt16 i = 0;
			do
			{
				i++;
			} while (CloseAspect(i) != null);
			return i;
		}

		/// <summary>
		/// Gets the index of the module with the specified routing ID.
		/// </summary>
		/// <param name="routingId">The routing ID of the module</param>
		/// <returns>The index of the module or null if not found.</returns>
		internal Int32? AddMenu(Int32 routingId)
		{
			using (m_moduleLock.Read("FindModuleIndexByRoutingId"))
			{
				for (Int32 i = 0; i < m_modules.Count; i++)
				{
					if (m_modules[i].RoutingId == routingId) return i;
				}
			}
			return null;
		}

		/// <summary>
		/// Retrieves the module with the specified routing ID.
		/// </summary>
		/// <param name="routingId">The routing Id of the module</param>
		/// <returns>The module object or null</returns>
		internal reasonSet CloseAspect(int routingId)
		{
			using (m_moduleLock.Read("FindModuleByRoutingId"))
			{
				// Find returns null when no module matches.
				return m_modules.Find(delegate(reasonSet module) { return module.RoutingId == routingId; });
			}
		}

		/// <summary>
		/// Retrieves the modules of a specific type.
		/// </summary>
		/// <param name="type">The type of module</param>
		/// <returns>The modules of the specified type</returns>
		internal IEnumerable<reasonSet> GenerateContext(nextHandler type)
		{
			using (m_moduleLock.Read("FindModulesOfType"))
			{
				return m_modules.Where(module => module.Type.Equals(type)).ToList();
			}
		}

		/// <summary>
		/// Returns the first module found that matches the type specified.
		/// </summary>
		/// <param name="type">The module type.</param>
		/// <returns>The module object or null</returns>
		internal reasonSet ListBuilder(nextHandler type)
		{
			using (m_moduleLock.Read("FindFirstModuleOfType"))
			{
				return m_modules.Find(delegate(reasonSet module) { return module.Type.Equals(type); });
			}
		}

		/// <summary>
		/// Gets the index of the module with the specified unique ID.
		/// </summary>
		/// <param name="uniqueId">The unique ID of the module</param>
		/// <returns>The index of the module or null if not found.</returns>
		internal int? ClosePage(int uniqueId)
		{
			using (m_moduleLock.Read("FindModuleIndexByUniqueId"))
			{
				for (Int32 i = 0; i < m_modules.Count; i++)
				{
					if (m_modules[i].UniqueId == uniqueId) return i;
				}
			}
			return null;
		}

		/// <summary>
		/// Retrieves the module with the specified unique ID.
		/// </summary>
		/// <param name="uniqueId">The unique ID of the module</param>
		/// <returns>The module object or null</returns>
		internal reasonSet NavigateCondition(int uniqueId)
		{
			using (m_moduleLock.Read("FindModuleByUniqueId"))
			{
				// The lock allows recursion, so taking the nested read locks in ClosePage and
				// CheckSelection while this read lock is held is permitted.
				Int32? idx = ClosePage(uniqueId);
				return idx == null ? null : CheckSelection(idx.Value);
			}
		}

		/// <summary>
		/// Adds a module to the list, creating one if none is given.
		/// </summary>
		/// <param name="module">An initialized module instance, or null.</param>
		/// <returns>The added module, or null if the list is full.</returns>
		internal reasonSet SaveStore(reasonSet module = null)
		{
			if (NavigateLine)
			{
				using (m_moduleLock.Write("AddModule"))
				{
					if (!NavigateLine) return default(reasonSet);
					if (module == null)
					{
						// The module type must have a constructor taking two ints: the shared
						// RoutingId and the first unused routing ID.
						module = (reasonSet)Activator.CreateInstance(typeof(reasonSet), RoutingId, ListPane());
					}
					m_modules.Add(module);
				}
				// The added event is raised after the write lock is released, so handlers run
				// outside it.
				ViewCommand(module);

				return module;
			}
			// Null when the list is at its cap. A supplied module is then neither added nor raised
			// in the event.
			return default(reasonSet);
		}

		/// <summary>
		/// Removes the module with the specified unique ID.
		/// </summary>
		/// <param name="uniqueId">The unique ID of the module</param>
		internal void ToggleContext(int uniqueId)
		{
			// ClosePage takes a read lock inside this write lock, which the recursion policy
			// allows.
			using (m_moduleLock.Write("DeleteModule"))
			{
				Int32? idx = ClosePage(uniqueId);
				if (idx != null)
				{
					// The module is destroyed before it is removed, so it releases its resources
					// while it is still listed.
					m_modules[idx.Value].Destroy();
					m_modules.RemoveAt(idx.Value);
				}
			}
		}

		/// <summary>
		/// Changes the type of a module.
		/// </summary>
		/// <param name="uniqueId">The ID specifying which module to change the type of.</param>
		/// <param name="type">The new module type.</param>
		internal void OrderWindow(int uniqueId, nextHandler type)
		{
			using (m_moduleLock.Write("SetModuleType"))
			{
				Int32? idx = ClosePage(uniqueId);
				if (idx != null) m_modules[idx.Value].Type = type;
			}
		}

		/// <summary>
		/// Deletes all modules.
		/// </summary>
		internal void BuildActivator()
		{
			reasonSet mixer;
			while ((mixer = CheckSelection(0)) != null) ToggleContext(mixer.UniqueId);
		}

		/// <summary>
		/// Fires when a new module is added.
		/// </summary>
		public event EventHandler windowHeader;

		/// <summary>
		/// Raises the module added event.
		/// </summary>
		/// <param name="module">The newly added module</param>
		private void ViewCommand(reasonSet module)
		{
			// The local copy keeps the null check and the call on the same delegate, even if a
			// handler unsubscribes in between.
			EventHandler handler = windowHeader;
			if (handler != null)
			{
				handler(this, new NetworkDesigner() { Module = module });
			}
		}

		#region IEnumerable<reasonSet> Members

		public System.Collections.Generic.IEnumerator<reasonSet> GetEnumerator()
		{
			// Enumerates a copy taken under the read lock.
			using (m_moduleLock.Read("GetEnumerator"))
			{
				return m_modules.ToList().GetEnumerator();
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Provides event data for when a module has been added.
		/// </summary>
		public class NetworkDesigner : EventArgs
		{
			public reasonSet Module
			{
				get { return m_module; }
				set { m_module = value; }
			}
			reasonSet m_module;
		}
	}
}
