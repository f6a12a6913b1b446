/*
 * Describes a mandatory command argument shown as <Name>. It moves the first remaining value into
 * the result under its name, or prints a usage error and returns false when none is left.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp {
	public class ContextScope : XmlFileHelper {
		public ContextScope(string name, string help, params object[] helpArgs)
			: base(name, string.Format(help, helpArgs)) { }
		internal override bool NavigateWindow(List<string> values, List<string> options, Dictionary<string, string> result) {
			if (values.Count == 0) {
				Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
				return false;
			}
			// values[0] is removed after being stored, so the next argument descriptor sees the
			// following value first.
			string value = values[0];
			result.Add(Name, value);
			values.Remove(value);
			return true;
		}
		public override string ToString() {
			return string.Format("<{0}>", Name);
		}
	}
}
