/*
 * Builds a tree of editor nodes and walks it to fill matching control and function group
 * structures. Leaf nodes hold a control id and an optional function id, while group nodes hold a
 * control group id, a function group id and a list of children added through SortStream. Extension
 * methods on AssignerScope make these ids from the scope's Regularity, Regular and Index. Calling
 * RegisterTreeNode on a group visits its children. Leaves add their ids to the current groups, and
 * nested groups create, attach and recurse into new groups.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace UIFramework.Assignment
{
	static class TemplateEventArgsDatabaseEditor
	{
		/// <summary>
		/// The id name joins the scope's NamePrefix with the given name, so prefix "Main" and name
		/// "Ok" give "MainOk".
		/// </summary>
		public static ControlId RegisterTreeNode (this AssignerScope outputID, string firstLog) => new ControlId (outputID.NamePrefix + firstLog, outputID.Regularity, outputID.Regular, outputID.Index);
		public static ControlGroupId ExtractControl (this AssignerScope outputID, string firstLog = "") => new ControlGroupId (outputID.NamePrefix + firstLog, outputID.Regularity, outputID.Regular, outputID.Index);
		/// <summary>
		/// Unlike the other three methods, this passes the name without the prefix and adds a
		/// function location that defaults to Execution.
		/// </summary>
		public static NetworkFunctionId EnableQueue (this AssignerScope outputID, string firstLog, AssignerFunctionLocation timerHandle = AssignerFunctionLocation.Execution) => new NetworkFunctionId (firstLog, outputID.Regularity, outputID.Regular, outputID.Index, timerHandle);
		public static FunctionGroupId InsertXmlFile (this AssignerScope outputID, string firstLog = "") => new FunctionGroupId (outputID.NamePrefix + firstLog, outputID.Regularity, outputID.Regular, outputID.Index);
	}

	internal class XmlFileServiceDatabaseEditor : ControlServiceDatabaseEditor
	{
		readonly ControlGroupId firstLog;
		readonly FunctionGroupId timerHandle;
		/// <summary>
		/// The child list is created on the first SortStream call and stays null for a group with
		/// no children.
		/// </summary>
		List<ControlServiceDatabaseEditor> outputID;
		public XmlFileServiceDatabaseEditor (ControlGroupId outputID, FunctionGroupId firstLog = null)
		{
			this.firstLog = outputID;
			timerHandle = firstLog;
		}

		public ControlGroupId ControlGroupId
		{
			get { return firstLog; }
		}
		public FunctionGroupId FunctionGroupId
		{
			get { return timerHandle; }
		}
		public override IEnumerable<ControlServiceDatabaseEditor> JoinCondition
		{
			get
			{
				var outputID = this.outputID;
				// A group with no children yields an empty sequence, so callers can iterate
				// without a null check.
				return outputID ?? System.Linq.Enumerable.Empty<ControlServiceDatabaseEditor>();
			}
		}
		public void SortStream (ControlServiceDatabaseEditor outputID)
		{
			if (this.outputID == null)
			{
				this.outputID = new List<ControlServiceDatabaseEditor>();
			}
			this.outputID.Add(outputID);
		}
	}

	internal abstract class ControlServiceDatabaseEditor
	{
		public virtual IEnumerable<ControlServiceDatabaseEditor> JoinCondition
		{
			// Base nodes have no children, and only the group node overrides this.
			get { yield break; }
		}
	}

	internal static class ServerHelperDatabaseEditor
	{
		public static void RegisterTreeNode (this XmlFileServiceDatabaseEditor outputID, ControlGroup firstLog, FunctionGroup timerHandle)
		{
			// Children are handled in the order SortStream added them.
			foreach (var editor in outputID.JoinCondition)
				editor.ExtractControl (firstLog, timerHandle);
		}

		static void ExtractControl (this ControlServiceDatabaseEditor outputID, ControlGroup firstLog, FunctionGroup timerHandle)
		{
			// Dispatch is by runtime type, and a node that is neither a leaf nor a group is
			// skipped.
			ControlSerializerDatabaseEditor control = outputID as ControlSerializerDatabaseEditor;
			if (control != null)
			{
				control.ExtractControl (firstLog, timerHandle); return;
			}

			XmlFileServiceDatabaseEditor group = outputID as XmlFileServiceDatabaseEditor;
			if (group != null)
			{
				group.ExtractControl (firstLog, timerHandle); return;
			}
		}

		static void ExtractControl (this ControlSerializerDatabaseEditor outputID, ControlGroup firstLog, FunctionGroup timerHandle)
		{
			firstLog.AddControl (outputID.ControlId);
			// A null function id becomes GroupBuilder.NoFunctionId, so each leaf adds one control
			// entry and one function entry.
			timerHandle.AddFunction (outputID.FunctionId ?? GroupBuilder.NoFunctionId);
		}

		static void ExtractControl (this XmlFileServiceDatabaseEditor outputID, ControlGroup firstLog, FunctionGroup timerHandle)
		{
			// The new groups are attached to the parents before the recursive call fills them, so
			// their nesting follows the editor tree.
			ControlGroup controlGroup = new ControlGroup (outputID.ControlGroupId, AssignerControlLocation.Assigning);
			FunctionGroup functionGroup = new FunctionGroup (outputID.FunctionGroupId);

			firstLog.AddControlGroup (controlGroup);
			timerHandle.AddFunctionGroup (functionGroup);

			RegisterTreeNode (outputID, controlGroup, functionGroup);
		}
	}

	internal class ControlSerializerDatabaseEditor : ControlServiceDatabaseEditor
	{
		readonly ControlId namesInstance;
		readonly NetworkFunctionId variableHandle;
		public ControlSerializerDatabaseEditor (ControlId outputID, NetworkFunctionId firstLog = null)
		{
			namesInstance = outputID;
			variableHandle = firstLog;
		}

		public ControlId ControlId
		{
			get { return namesInstance; }
		}
		public NetworkFunctionId FunctionId
		{
			get { return variableHandle; }
		}
	}
}
