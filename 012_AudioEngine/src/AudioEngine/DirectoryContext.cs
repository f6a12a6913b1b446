/*
 * Declares a write-only bool FormatForm, which AddinEventArgs and ToolboxResolver both implement.
 */
using System.CodeDom.Compiler;
using DspIO;

namespace AudioEngine {
	public interface DirectoryContext {
		bool FormatForm { set; }
	}
	
}
