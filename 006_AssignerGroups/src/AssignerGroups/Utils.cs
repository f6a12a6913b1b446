/*
 * Defines two immutable generic pairs whose instances compare and hash by value, so two pairs
 * holding equal components behave as the same key in hashed collections. Each pair keeps its two
 * components in readonly fields set once by the constructor and read back through properties.
 * Equals checks the runtime type and then both components with their default comparers, and
 * GetHashCode mixes the same two components, keeping it consistent with Equals. ToString prints
 * both components for diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.Assigner;
 
namespace PRIRORA.AssignerGroups
{
	/// <summary>
	/// Pair of a control id and a function id.
	/// </summary>
	internal sealed class DatabaseToken<T0, T1>
	{
		/// <summary>
		/// Hidden from the debugger's variable view; the same values show through the public
		/// properties.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 queryID;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 activeFont;
 
		[DebuggerHidden]
		public
		DatabaseToken(T0 queryID, T1 activeFont)
		{
			this.queryID = queryID;
			this.activeFont = activeFont;
		}
 
		public T0 controlId
		{
			get { return queryID; }
		}
 
		public T1 functionId
		{
			get { return activeFont; }
		}
 
		[DebuggerHidden]
		public override String ToString()
		{
			StringBuilder objBuilder = new StringBuilder();
 
			// A null component is appended as empty text, giving "{ controlId = , functionId =
			// }".
			objBuilder.Append("{ controlId = ");
			objBuilder.Append(queryID);
			objBuilder.Append(", functionId = ");
			objBuilder.Append(activeFont);
			objBuilder.Append(" }");
 
			return objBuilder.ToString();
		}
 
		[DebuggerHidden]
		public override Boolean Equals(Object value)
		{
			// The cast yields null for a null argument or any other type, including an ActionSet
			// with the same components, so those cases return false.
			DatabaseToken<T0, T1> objException = value as DatabaseToken<T0, T1>;
 
			return
				objException != null
				&& EqualityComparer<T0>.Default.Equals(queryID, objException.queryID)
				&& EqualityComparer<T1>.Default.Equals(activeFont, objException.activeFont);
		}
 
		[DebuggerHidden]
		public override Int32 GetHashCode()
		{
			// Each step multiplies the running hash by a constant and adds a component's hash, so
			// swapping the two components usually changes the result; null components hash as
			// zero.
			Int32 hash = 718283840;
 
			hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(queryID);
			hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(activeFont);
 
			return hash;
		}
	}
 
	/// <summary>
	/// Pair of a control group and a function group.
	/// </summary>
	internal sealed class ActionSet<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 queryID;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 activeFont;
 
		[DebuggerHidden]
		public
		ActionSet(T0 queryID, T1 activeFont)
		{
			this.queryID = queryID;
			this.activeFont = activeFont;
		}
 
		/// <summary>
		/// Get the control group.
		/// </summary>
		public T0 containedControlGroup
		{
			get { return queryID; }
		}
 
		/// <summary>
		/// Get the function group.
		/// </summary>
		public T1 containedFunctionGroup
		{
			get { return activeFont; }
		}
 
		[DebuggerHidden]
		public override String ToString()
		{
			StringBuilder objBuilder = new StringBuilder();
 
			objBuilder.Append("{ containedControlGroup = ");
			objBuilder.Append(queryID);
			objBuilder.Append(", containedFunctionGroup = ");
			objBuilder.Append(activeFont);
			objBuilder.Append(" }");
 
			return objBuilder.ToString();
		}
 
		[DebuggerHidden]
		public override Boolean Equals(Object value)
		{
			// As in DatabaseToken, a different runtime type or null compares unequal.
			ActionSet<T0, T1> objException = value as ActionSet<T0, T1>;
 
			return
				objException != null
				&& EqualityComparer<T0>.Default.Equals(queryID, objException.queryID)
				&& EqualityComparer<T1>.Default.Equals(activeFont, objException.activeFont);
		}
 
		[DebuggerHidden]
		public override Int32 GetHashCode()
		{
			// Same mixing scheme as DatabaseToken, but it starts from a different seed.
			Int32 hash = 281256221;
 
			hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(queryID);
			hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(activeFont);
 
			return hash;
		}
	}
}
