/*
 * Three AssignableControlAttribute subclasses differ only in the parameter id type their
 * constructor accepts; each passes the name and id to the base with null as the third argument.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels {
	internal class ProjectHelperMethodTree: AssignableControlAttribute {
		public ProjectHelperMethodTree(string name, DeviceParameterId parameterId): base(name, parameterId, null) {

		}
	}

	internal class ResourceProviderMethodTree: AssignableControlAttribute {
		/// <summary>
		/// Typing each constructor's id makes passing the wrong id kind a compile error.
		/// </summary>
		public ResourceProviderMethodTree(string name, GpiInputParameterId parameterId): base(name, parameterId, null) {
			
		}
	}

	internal class MethodCollectionMethodTree: AssignableControlAttribute {
		public MethodCollectionMethodTree(string name, GpiOutputParameterId parameterId): base(name, parameterId, null) {
			
		}
	}
}
