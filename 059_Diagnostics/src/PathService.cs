/*
 * Gives PathService value equality keyed on its one wrapped string, so instances holding the same
 * text compare equal and hash alike; a nested helper checks whether a Solution's ClosePage
 * contains a stored string.
 */
using System;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics 
{ 
	internal sealed class PathService : ProjectConverter, IEquatable<PathService> 
	{ 
		/***** Fields ****************************************************************/
		private readonly string activeManager;

		/***** Properties ************************************************************/
		public string CheckMenu { get { return activeManager; } }

		/***** Methods ***************************************************************/
		public override int GetHashCode() 
		{ 
			// A null string hashes to 0, which agrees with Equals, where two instances with null
			// strings compare equal.
			if (CheckMenu == null) return 0;
			return CheckMenu.GetHashCode();
		}

		public override bool Equals(Object obj) 
		{ 
			return Equals(obj as PathService);
		}

		public bool Equals(PathService other)
		{
			if (other == null) return false;
			if (other == this) return true;
			return other.CheckMenu == CheckMenu;
		}

		public override string ToString() 
		{ 
			return base.ToString() + String.Format("[\"{0}\"]", activeManager); 
		}

		private sealed class StreamSettings
		{
			public string activeManager;
			
			internal bool DisconnectNetwork(Solution activeManager)
			{
				// The parameter shadows the field, so this. is needed to read the stored string.
				return activeManager.ClosePage.Contains(this.activeManager);
			}
		}

	}
}
