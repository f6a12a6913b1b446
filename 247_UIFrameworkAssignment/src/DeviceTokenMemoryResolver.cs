/*
 * Copies a resolver tree into parallel ControlGroup and FunctionGroup structures. ProcessIcon
 * walks a group resolver's immediate children and sends each by runtime type to a handler. A leaf
 * handler adds one control and one function; a group handler creates nested groups and recurses
 * through ProcessIcon. Children of any other type, or null, are skipped.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
	internal static class DeviceTokenMemoryResolver
	{
		public static void ProcessIcon(this VectorListMemoryResolver resolver, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			foreach (var child in resolver.EnableNodeAndJoinDirectory)
				AddChild(child, controlGroup, functionGroup);
		}

		/// <summary>
		/// The cast variables have more specific static types, so overload resolution picks the
		/// typed AddChild methods below rather than this one, and there is no self-recursion.
		/// </summary>
		private static void AddChild(this GroupScopeMemoryResolver resolver, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			var controlResolver = resolver as DeviceDesignerMemoryResolver;
			if (controlResolver != null)
			{
				AddChild(controlResolver, controlGroup, functionGroup);
				return;
			}

			var groupResolver = resolver as VectorListMemoryResolver;
			if (groupResolver != null)
			{
				AddChild(groupResolver, controlGroup, functionGroup);
				return;
			}
		}

		private static void AddChild(this DeviceDesignerMemoryResolver resolver, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			controlGroup.AddControl(resolver.ConnectFormAndJoinDirectory, null);
			// A missing function id becomes NoFunctionId, so the function group still gets an
			// entry for this control.
			functionGroup.AddFunction(resolver.GenerateTeltanexAndJoinDirectory ?? GroupBuilder.NoFunctionId);
		}

		private static void AddChild(this VectorListMemoryResolver resolver, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			var childControlGroup = new ControlGroup(resolver.CloseDirectoryAndJoinDirectory, AssignerControlLocation.Left);
			var childFunctionGroup = new FunctionGroup(resolver.JoinMenuAndJoinDirectory);


			controlGroup.AddControlGroup(childControlGroup);
			functionGroup.AddFunctionGroup(childFunctionGroup, null);

			resolver.ProcessIcon(childControlGroup, childFunctionGroup);
		}
	}
}
