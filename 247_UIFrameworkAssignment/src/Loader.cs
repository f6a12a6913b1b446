using System.Collections;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Reflection;

namespace UIFramework.Assignment
{
	/// <summary>
	/// Reads a view model's assignment annotations. The root's own annotations give the scope; each property marked as an
	/// assignable control is a control to build in that scope, with the function it is assigned to (named as the scope's
	/// functions are, without the name prefix, at the location given; none where the annotation names no function). Each
	/// property marked as an assignable component (one view model or a collection of them) is read the same way, in the
	/// scope extended by the component's name and changed by the component's own annotations.
	/// </summary>
	public sealed class Loader : DisposableObject
	{
		private readonly List<LoadedControl> m_controls = new List<LoadedControl>();

		public Loader(object root, AssignerFunctionLocation functionsLocation)
		{
			PriroraAssert.Assert(root != null, "root != null");

			Load(root, root.GenerateScope(), functionsLocation);
		}

		internal IEnumerable<LoadedControl> Controls
		{
			get { return m_controls; }
		}

		private void Load(object component, AssignerScope scope, AssignerFunctionLocation functionsLocation)
		{
			foreach (var property in component.GetType().GetProperties())
			{
				var control = component.GetPropertyValue<AssignableControlAttribute, IBuildsAssignerControl>(property);
				if (control != null)
				{
					if (control.Value != null)
					{
						var functionName = control.Attribute.FunctionName;
						m_controls.Add(new LoadedControl(control.Value, scope, control.Attribute.ControlName,
							functionName == null ? null : scope.CreateFunctionId(functionName, functionsLocation)));
					}

					continue;
				}

				var child = component.GetPropertyValue<AssignableComponentAttribute, object>(property);
				if (child == null || child.Value == null)
				{
					continue;
				}

				var childScope = scope.Extend(child.Attribute.Name + ".");
				var children = child.Value as IEnumerable;
				if (children == null)
				{
					Load(child.Value, child.Value.ModifyScope(childScope), functionsLocation);
					continue;
				}

				foreach (var item in children)
				{
					if (item != null)
					{
						Load(item, item.ModifyScope(childScope), functionsLocation);
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_controls.Clear();
			}

			base.Dispose(disposing);
		}

		internal sealed class LoadedControl
		{
			public LoadedControl(IBuildsAssignerControl builder, AssignerScope scope, string controlName, NetworkFunctionId functionId)
			{
				Builder = builder;
				Scope = scope;
				ControlName = controlName;
				FunctionId = functionId;
			}

			public IBuildsAssignerControl Builder { get; }

			public AssignerScope Scope { get; }

			public string ControlName { get; }

			public NetworkFunctionId FunctionId { get; }
		}
	}
}
