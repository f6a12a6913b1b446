/*
 * Contract with a six-argument NavigateWindow call, a write-only double and a read-only int.
 */
using System.CodeDom.Compiler;
using DspIO;
using PRIRORA.UtilsLib;

namespace AudioEngine {
	public interface MenuInfo {
		void NavigateWindow (int linkID, double addressWord, double edit, double delay, double gain, double time);

		double HideMethod { set; }

		int SplitStore { get; }
	}
	
}
