/*
 * Stores two integer values addressed by ID 0 and ID 1, plus three doubles and two flags, all
 * guarded by one shared lock. InsertToolbar writes a value by ID and ReplaceActivity reads it
 * back. A flag set by ExitPartition decides which of the two values OpenPath forwards to a second
 * destination. The destination IDs are fixed readonly fields.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Blacklight;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
	public abstract partial class ConfigResolver : ConnectionEditor, NetworkTable
	{
		protected int userDataInitialized;
		protected int lockPosition;
		
		/// <summary>
		/// Selects the value that LoadMenu returns: lockPosition when true, userDataInitialized
		/// when false.
		/// </summary>
		bool containerLength;
		protected bool categoryList;

		protected double timerInitialized, parentSession, optionsToken;

		readonly int firstPath, currentLine, optionsMap, nodeID, nameHandle, previousNode, lineInitialized, activeSession;

		protected ConfigResolver(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl, int userDataID, int categoryID, int keywordsCount, int queryCache, int containerCollection, int categoryEnabled, int lineList)
			: this(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount, queryCache, containerCollection, categoryEnabled, new List<int>() { lineList }) { }

		/// <summary>
		/// Calls OpenPath right after changing the flag, so the newly selected value is sent
		/// without waiting for the next InsertToolbar.
		/// </summary>
		public void ExitPartition(bool urlList)
		{
			lock(categoryID)
			{
				containerLength = urlList;

				OpenPath();
			}
		}

		double NetworkTable.QuoteConnection
		{
			set
			{
				lock(categoryID)
				{
					timerInitialized = value;
					BuildComponent(nodeID, timerInitialized);
				}
			}
		}

		public override int CopyVector { get { return 2; } }

		public override int AllocateActivator { get { return 2; } }

		protected int LoadMenu()
		{
			int e;
			lock(categoryID)
			{
				// mixer and matrix use ID_Levels, others use FaderID
				e = containerLength ? lockPosition : userDataInitialized;
			}
			return e;
		}

		/// <summary>
		/// Takes the lock again even when called from inside it, which works because a C# lock is
		/// reentrant on the same thread.
		/// </summary>
		void OpenPath() { lock(categoryID) { OrderDisk(currentLine, LoadMenu()); } }

		public bool AllocateToolbar
		{
			set
			{
				lock(categoryID)
				{
					categoryList = value;
					DisposeToolbar(optionsMap, categoryList);
				}
			}
		}

		public double ChangeForm
		{
			set
			{
				lock(categoryID)
				{
					parentSession = value;

					// The value is stored as a double but sent as a float, so precision beyond
					// float is lost in the message.
					ReplaceRegistry(nameHandle, (float)parentSession);
				}
			}
		}

		public double RemoveAspect
		{
			set
			{
				lock(categoryID)
				{
					optionsToken = value;

					ReplaceRegistry(previousNode, (float)optionsToken);
				}
			}
		}

		// we shouldn't call ConfigQueue per channel from inside a lock!
		public override void InsertToolbar(int urlList, int cancelInitialized)
		{
			lock(categoryID)
			{
				if(urlList == 0 /*gainId*/) // gain
				{
					userDataInitialized = cancelInitialized;

					OrderDisk(firstPath, userDataInitialized);

					// For example, with the flag false, InsertToolbar(0, 3) sends 3 to firstPath
					// and again to currentLine. With the flag true, InsertToolbar(1, 7) sends 7
					// only to currentLine. Any other ID is ignored.
					if(!containerLength) OpenPath();
				}
				else if(urlList == 1 /*muteID*/)
				{
					lockPosition = cancelInitialized;

					if(containerLength) OpenPath();
				}
			}
		}

		public override int ReplaceActivity(int urlList)
		{
			int e;
			lock(categoryID)
			{
				if(urlList == 0 /*gainId*/)
				{
					e = userDataInitialized;
				}
				else if(urlList == 1 /*muteID*/)
				{
					e = lockPosition;
				}
				else { e = MemoryCollection.cancelInitialized; }
			}
			return e;
		}

		/// <summary>
		/// Reads only readonly fields, so no lock is taken; every ID other than 1 maps to
		/// lineInitialized.
		/// </summary>
		public override int SplitContext(int urlList)
		{
			int e;
			if(urlList == 1 /*muteID*/)
			{
				e = activeSession;
			}
			else { e = lineInitialized; }
			return e + SaveDialog;
		}
	}
}
