/*
 * Describes an optional command argument shown as [Name]. It moves the first remaining value, if
 * any, into the result under its name and never reports failure.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp {
	public class ServerService : XmlFileHelper {
		public ServerService(string name, string help, params object[] helpArgs)
			: base(name, string.Format(help, helpArgs)) { }
		internal override bool NavigateWindow(List<string> values, List<string> options, Dictionary<string, string> result) {
			if (values.Count > 0) {
				string value = values[0];
				result.Add(Name, value);
				values.Remove(value);
			}
			return true;
		}
		public override string ToString() {
			return string.Format("[{0}]", Name);
		}
	}
}
