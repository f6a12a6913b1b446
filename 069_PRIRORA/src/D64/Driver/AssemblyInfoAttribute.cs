/*
 * Declares an attribute that takes one string argument and never stores it.
 */
using System;

namespace D64.Driver {
	internal class AssemblyInfoAttribute : Attribute {
		public AssemblyInfoAttribute(string str) {}
	}
}
