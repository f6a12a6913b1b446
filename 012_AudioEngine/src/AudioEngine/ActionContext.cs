/*
 * Provides a base for blocks that send values as messages through a context dictionary and check
 * the values that come back. Every send helper builds a PathDesigner with ShowDockingPane(handle,
 * 8192), writes the block number userDataAvailable first, then its payload, calls SearchPackage
 * and hands the message to DisconnectBookmark. Every check helper builds the same header, passes
 * it to ExtractToolbar, reads the reply fields in a fixed order, releases the section with
 * ClearTextFile and compares the fields with expected values, printing a FAIL line on mismatch.
 * Float and double values are compared within a tolerance of 1e-05.
 */
using System;
using PRIRORA.Severity;

namespace AudioEngine {
	/// <summary>
	/// Subclasses supply the abstract members; the protected helpers below all share idInstance as
	/// the dictionary that takes and answers messages and userDataAvailable as the first value of
	/// every message and reply.
	/// </summary>
	public abstract class ActionContext {
		/// <summary>
		/// Tolerance for comparing received values with expected ones. Scalar float and double
		/// checks fail only when the difference exceeds it, while array checks need each difference
		/// to be strictly below it. Parameters with the same name shadow it, so the helpers reach
		/// it as ActionContext.childHandler.
		/// </summary>
		private const double childHandler = 1e-05;

		public abstract void ConnectTeltanex();
		public abstract int EnableStream { get; }
		public abstract int OrderRegistry { get; }
		public abstract void CopyLine();
		public abstract bool FormatPartition();
		/// <summary>
		/// The dictionary every helper uses: DisconnectBookmark after sending, ExtractToolbar to
		/// get a reply. Several helpers have a parameter of the same name and reach the field
		/// through this.
		/// </summary>
		protected readonly ContextDictionary idInstance;
		protected object nameHandle = new object();
		/// <summary>
		/// Fixed at construction and exposed through SplitTreeNode; every helper writes it as the
		/// first int of a message, and every check expects it as the first int read back.
		/// </summary>
		protected readonly int userDataAvailable;
		/// <summary>
		/// Backs UpdateActivity; the constructor starts it at false, and in this class only the
		/// setter changes it.
		/// </summary>
		protected bool containerInstance;
		/// <summary>
		/// The parameter named childHandler here is the dictionary, not the tolerance constant; it
		/// and sessionPosition are stored unchanged.
		/// </summary>
		protected ActionContext(ContextDictionary childHandler, int sessionPosition) {
			idInstance = childHandler;
			userDataAvailable = sessionPosition;
			containerInstance = false;
		}
		/// <summary>
		/// Created once for the type with the name ProcessBlock and the flag true, and shared by
		/// all instances and subclasses.
		/// </summary>
		protected static SeverityTraceSource sessionPosition = new SeverityTraceSource("ProcessBlock", true);
		/// <summary>
		/// The default throws NotImplementedException, so a subclass that is asked for this must
		/// override it; HideIcon and OpenWindow below follow the same rule.
		/// </summary>
		public virtual int InsertDomain(int childHandler) {
			throw new NotImplementedException("ProcessBlock.GetOutputSlot must be overridden");
		}
		public virtual void HideIcon(int childHandler, int sessionPosition) {
			throw new NotImplementedException("ProcessBlock.SetInputRoute must be overridden");
		}
		public virtual int OpenWindow(int childHandler) {
			throw new NotImplementedException("ProcessBlock.GetInputRoute must be overridden");
		}
		public int SplitTreeNode {
			get {
				return userDataAvailable;
			}
		}
		public bool UpdateActivity {
			get {
				return containerInstance;
			}
			set {
				containerInstance = value;
			}
		}
		/// <summary>
		/// Sends a message carrying only the block number. The designer is built for the given
		/// handle with the argument 8192, the block number is written, SearchPackage runs after all
		/// writes, and only then is the message passed to DisconnectBookmark with false; every send
		/// helper below keeps this order and adds its payload between the block number and
		/// SearchPackage.
		/// </summary>
		protected void SplitTextFile(int childHandler) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Same as SplitTextFile, with one bool written after the block number.
		/// </summary>
		protected void HideDisk(int childHandler, bool sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SelectDevice(sessionPosition);
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number, the int, then the bool; the field is reached as this.idInstance
		/// because the bool parameter shares its name.
		/// </summary>
		protected void ReplaceRegistry(int childHandler, int sessionPosition, bool idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			e.SelectDevice(idInstance);
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number followed by one more int.
		/// </summary>
		protected void UnregisterForm(int childHandler, int sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes each element in array order after the block number; the element count is not
		/// written, and an empty array sends only the block number.
		/// </summary>
		protected void DeleteImage(int childHandler, int[] sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			foreach (int i in sessionPosition) {
				e.HideXmlFile(i);
			}
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// A uint payload is written with PrintFile, not HideXmlFile.
		/// </summary>
		protected void ReplaceMemory(int childHandler, uint sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.PrintFile(sessionPosition);
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number and an int with HideXmlFile, then the uint with PrintFile.
		/// </summary>
		protected void SelectOptions(int childHandler, int sessionPosition, uint idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			e.PrintFile(idInstance);
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Each uint element goes through PrintFile in array order; an empty array sends only the
		/// block number.
		/// </summary>
		protected void IncreaseToolbox(int childHandler, uint[] sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			foreach (uint i in sessionPosition) {
				e.PrintFile(i);
			}
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes three ints: the block number, then the two parameters in order.
		/// </summary>
		protected void ResolveView(int childHandler, int sessionPosition, int idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// A float payload is written with IncreaseServer.
		/// </summary>
		protected void LoadPath(int childHandler, float sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.IncreaseServer(sessionPosition);
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Each float element goes through IncreaseServer in array order; an empty array sends only
		/// the block number.
		/// </summary>
		protected void ResolveComponent(int childHandler, float[] sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			float f;
			foreach (float i in sessionPosition) {
				f = (float)i;
				e.IncreaseServer(f);
			}
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// A double payload is written with CloseMethod.
		/// </summary>
		protected void DisconnectDeployment(int childHandler, double sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.CloseMethod(sessionPosition);
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Each double element goes through CloseMethod in array order.
		/// </summary>
		protected void CloseOutline(int childHandler, double[] sessionPosition) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			foreach (double i in sessionPosition) {
				double d = (double)i;
				e.CloseMethod(d);
			}
			e.SearchPackage();
			idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number, an int, then a float through IncreaseServer.
		/// </summary>
		protected void FormatFile(int childHandler, int sessionPosition, float idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			e.IncreaseServer(idInstance);
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number and one int, then every float of the array through
		/// IncreaseServer.
		/// </summary>
		protected void DisableAction(int childHandler, int sessionPosition, float[] idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			float f;
			foreach (float i in idInstance) {
				f = (float)i;
				e.IncreaseServer(f);
			}
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number, an int, then a double through CloseMethod.
		/// </summary>
		protected void SearchAssembly(int childHandler, int sessionPosition, double idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			e.CloseMethod(idInstance);
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Writes the block number and one int, then every double of the array through CloseMethod.
		/// </summary>
		protected void EnableQueue(int childHandler, int sessionPosition, double[] idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.HideXmlFile(sessionPosition);
			double d;
			foreach (double i in idInstance) {
				d = (double)i;
				e.CloseMethod(d);
			}
			e.SearchPackage();
			this.idInstance.DisconnectBookmark(e, false);
		}
		/// <summary>
		/// Sends only the block number, but to ExtractToolbar instead of DisconnectBookmark, and
		/// checks the reply: an int then a bool. A null reply returns false with no output.
		/// Otherwise a mismatch prints one FAIL line labelled with the string sessionPosition and
		/// returns false; for example, with block number 5 and expected bool true, a reply of 5 and
		/// false fails.
		/// </summary>
		protected bool CleanSymbol(int childHandler, string sessionPosition, bool idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			// The reads take the reply fields in the order they were written, so the int is read
			// before the bool.
			int i = section.ChangeDrive();
			bool d = section.ChangeGroup();
			// Released before the comparison, so the section is freed on both the pass and the
			// fail path.
			TextFileScope.ClearTextFile(section);
			if (i != userDataAvailable || d != idInstance) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i + ", b1=" + idInstance + ", recB1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes the block number and idInstance, but checks the reply against the field
		/// this.userDataAvailable, the parameter userDataAvailable and containerInstance; the
		/// written idInstance is not compared. Both later parameters shadow fields, so this. marks
		/// the field uses.
		/// </summary>
		protected bool CopyPage(int childHandler, string sessionPosition, int idInstance, int userDataAvailable, bool containerInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			bool d = section.ChangeGroup();
			TextFileScope.ClearTextFile(section);
			if (i != this.userDataAvailable || j != userDataAvailable || d != containerInstance) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1=" + userDataAvailable + ", recI1=" + j + ", b1=" + containerInstance + ", recB1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// The reply must hold the block number and then a second int equal to idInstance, both
		/// compared exactly.
		/// </summary>
		protected bool ReplaceDomain(int childHandler, string sessionPosition, int idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			TextFileScope.ClearTextFile(section);
			if (i != userDataAvailable || j != idInstance) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i + ", i1=" + idInstance + ", recI1=" + j);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads the block number and then as many ints as the expected array holds, releases the
		/// section, then compares. The comparison loop stops at the first mismatch, but a failure
		/// prints every expected and received pair. For ints a difference below 1e-05 means the
		/// values are equal.
		/// </summary>
		protected bool ReduceComponent(int childHandler, string sessionPosition, int[] idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			// Sized from the expected array, so an empty array reads only the block number and the
			// check rests on it alone.
			int[] recI = new int[idInstance.Length];
			int j;
			for (j = 0; j < idInstance.Length; j++) {
				recI[j] = section.ChangeDrive();
			}
			TextFileScope.ClearTextFile(section);
			bool d = (i == userDataAvailable);
			for (int k = 0; (k < idInstance.Length) && (d != false); k++) {
				d &= ((System.Math.Abs(recI[k] - idInstance[k]) < ActionContext.childHandler));
			}
			if (!d) {
				System.Console.Write("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i);
				for (j = 0; j < idInstance.Length; j++) {
					System.Console.Write(", i" + j + "=" + idInstance[j] + ", recI" + j + "=" + recI[j]);
				}
				System.Console.Write("\n");
			}
			return d;
		}
		/// <summary>
		/// Same pattern as ReduceComponent, with each element read through SplitControl as a uint.
		/// </summary>
		protected bool UnregisterTextFile(int childHandler, string sessionPosition, uint[] idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			uint[] recI = new uint[idInstance.Length];
			int j;
			for (j = 0; j < idInstance.Length; j++) {
				recI[j] = section.SplitControl();
			}
			TextFileScope.ClearTextFile(section);
			bool d = (i == userDataAvailable);
			for (int k = 0; (k < idInstance.Length) && (d != false); k++) {
				d &= ((System.Math.Abs(recI[k] - idInstance[k]) < ActionContext.childHandler));
			}
			if (!d) {
				System.Console.Write("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i);
				for (j = 0; j < idInstance.Length; j++) {
					System.Console.Write(", i" + j + "=" + idInstance[j] + ", recI" + j + "=" + recI[j]);
				}
				System.Console.Write("\n");
			}
			return d;
		}
		/// <summary>
		/// The reply is an int and then a uint read with SplitControl, both compared exactly.
		/// </summary>
		protected bool ExtractQueue(int childHandler, string sessionPosition, uint idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			uint j = section.SplitControl();
			TextFileScope.ClearTextFile(section);
			if (i != userDataAvailable || j != idInstance) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i + ", i1=" + idInstance + ", recI1=" + j);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Sends only the block number; the reply must be three ints: the block number, then
		/// idInstance, then the parameter userDataAvailable.
		/// </summary>
		protected bool UnregisterXmlFile(int childHandler, string sessionPosition, int idInstance, int userDataAvailable) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			int k = section.ChangeDrive();
			TextFileScope.ClearTextFile(section);
			if (i != this.userDataAvailable || j != idInstance || k != userDataAvailable) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1=" + idInstance + ", recI1=" + j + ", i2=" + userDataAvailable + ", recI2=" + k);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes the block number and idInstance, then expects three ints back: the block number,
		/// the parameter userDataAvailable and containerInstance; the written idInstance is not
		/// compared.
		/// </summary>
		protected bool EditQueue(int childHandler, string sessionPosition, int idInstance, int userDataAvailable, int containerInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			int k = section.ChangeDrive();
			TextFileScope.ClearTextFile(section);
			if (i != this.userDataAvailable || j != userDataAvailable || k != containerInstance) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1=" + userDataAvailable + ", recI1=" + j + ", i2=" + containerInstance + ", recI2=" + k);
				return false;
			}
			return true;
		}
		/// <summary>
		/// The reply is an int and then a float read with DetachPlugin. The float fails only if it
		/// differs by more than 1e-05, so expected 0.5 and received 0.500004 pass.
		/// </summary>
		protected bool OrderMemory(int childHandler, string sessionPosition, float idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			float d = section.DetachPlugin();
			TextFileScope.ClearTextFile(section);
			if (i != userDataAvailable || System.Math.Abs(d - idInstance) > ActionContext.childHandler) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i + ", f1=" + idInstance + ", recF1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads one float per expected element with DetachPlugin. Unlike OrderMemory, each
		/// difference must be strictly below 1e-05, so a difference exactly equal to it fails here.
		/// </summary>
		protected bool ChangeForm(int childHandler, string sessionPosition, float[] idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			float[] recI = new float[idInstance.Length];
			int j;
			for (j = 0; j < idInstance.Length; j++) {
				recI[j] = section.DetachPlugin();
			}
			TextFileScope.ClearTextFile(section);
			bool d = (i == userDataAvailable);
			for (int k = 0; (k < idInstance.Length) && (d != false); k++) {
				d &= ((System.Math.Abs(recI[k] - idInstance[k]) < ActionContext.childHandler));
			}
			if (!d) {
				System.Console.Write("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i);
				for (j = 0; j < idInstance.Length; j++) {
					System.Console.Write(", f" + j + "=" + idInstance[j] + ", recF" + j + "=" + recI[j]);
				}
				System.Console.Write("\n");
			}
			return d;
		}
		/// <summary>
		/// Like OrderMemory, but the second field is a double read with ChangeDomain.
		/// </summary>
		protected bool UncheckDrive(int childHandler, string sessionPosition, double idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			double d = section.ChangeDomain();
			TextFileScope.ClearTextFile(section);
			if (i != userDataAvailable || System.Math.Abs(d - idInstance) > ActionContext.childHandler) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i + ", d1=" + idInstance + ", recD1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads one double per expected element with ChangeDomain and stops comparing at the first
		/// mismatch, printing all pairs on failure.
		/// </summary>
		protected bool ChangeSelection(int childHandler, string sessionPosition, double[] idInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			double[] recI = new double[idInstance.Length];
			int j;
			for (j = 0; j < idInstance.Length; j++) {
				recI[j] = section.ChangeDomain();
			}
			TextFileScope.ClearTextFile(section);
			bool d = (i == userDataAvailable);
			for (int k = 0; (k < idInstance.Length) && (d != false); k++) {
				d &= ((System.Math.Abs(recI[k] - idInstance[k]) < ActionContext.childHandler));
			}
			if (!d) {
				System.Console.Write("FAIL: check " + sessionPosition + ": num=" + userDataAvailable + ", recNum=" + i);
				for (j = 0; j < idInstance.Length; j++) {
					System.Console.Write(", d" + j + "=" + idInstance[j] + ", recD" + j + "=" + recI[j]);
				}
				System.Console.Write("\n");
			}
			return d;
		}
		/// <summary>
		/// Sends only the block number; the reply must be the block number, an int equal to
		/// idInstance and a float within 1e-05 of the parameter userDataAvailable.
		/// </summary>
		protected bool InsertXmlFile(int childHandler, string sessionPosition, int idInstance, float userDataAvailable) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			float d = section.DetachPlugin();
			TextFileScope.ClearTextFile(section);
			if (i != this.userDataAvailable || j != idInstance || System.Math.Abs(d - userDataAvailable) > ActionContext.childHandler) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1=" + idInstance + ", recI1=" + j + ", f1=" + userDataAvailable + ", recF1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes the block number and idInstance, then expects the block number, the parameter
		/// userDataAvailable and a float within 1e-05 of containerInstance; the written idInstance
		/// is not compared.
		/// </summary>
		protected bool OrderAddin(int childHandler, string sessionPosition, int idInstance, int userDataAvailable, float containerInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			float d = section.DetachPlugin();
			TextFileScope.ClearTextFile(section);
			if (i != this.userDataAvailable || j != userDataAvailable || System.Math.Abs(d - containerInstance) > ActionContext.childHandler) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1=" + userDataAvailable + ", recI1=" + j + ", f1=" + containerInstance + ", recF1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads two ints and then one float per expected element. The flag k starts true only when
		/// both ints match, so a bad int skips the float loop; the printout still lists every float
		/// pair.
		/// </summary>
		protected bool CloneMemory(int childHandler, string sessionPosition, int idInstance, int userDataAvailable, float[] containerInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			float[] recI = new float[containerInstance.Length];
			int d;
			for (d = 0; d < containerInstance.Length; d++) {
				recI[d] = section.DetachPlugin();
			}
			TextFileScope.ClearTextFile(section);
			bool k = (i == this.userDataAvailable) && (j == userDataAvailable);
			for (int l = 0; (l < containerInstance.Length) && (k != false); l++) {
				k &= ((System.Math.Abs(recI[l] - containerInstance[l]) < ActionContext.childHandler));
			}
			if (!k) {
				System.Console.Write("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1 =" + userDataAvailable + ", recI1=" + j);
				for (d = 0; d < containerInstance.Length; d++) {
					System.Console.Write(", f" + d + "=" + containerInstance[d] + ", recF" + d + "=" + recI[d]);
				}
				System.Console.Write("\n");
			}
			return k;
		}
		/// <summary>
		/// Like OrderAddin, but the last field is a double read with ChangeDomain; the FAIL line
		/// still labels it f1.
		/// </summary>
		protected bool HideSolution(int childHandler, string sessionPosition, int idInstance, int userDataAvailable, double containerInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			double d = section.ChangeDomain();
			TextFileScope.ClearTextFile(section);
			if (i != this.userDataAvailable || j != userDataAvailable || System.Math.Abs(d - containerInstance) > ActionContext.childHandler) {
				System.Console.WriteLine("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1=" + userDataAvailable + ", recI1=" + j + ", f1=" + containerInstance + ", recF1=" + d);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads two ints and then one double per expected element with ChangeDomain; an empty
		/// array makes the check rest on the two ints alone.
		/// </summary>
		protected bool ChangeCommand(int childHandler, string sessionPosition, int idInstance, int userDataAvailable, double[] containerInstance) {
			PathDesigner e = PathDesigner.ShowDockingPane(childHandler, 8192);
			e.HideXmlFile(this.userDataAvailable);
			e.HideXmlFile(idInstance);
			e.SearchPackage();
			TextFileScope section = this.idInstance.ExtractToolbar(e, false);
			if (section == null) {
				return false;
			}
			int i = section.ChangeDrive();
			int j = section.ChangeDrive();
			double[] recI = new double[containerInstance.Length];
			int d;
			for (d = 0; d < containerInstance.Length; d++) {
				recI[d] = section.ChangeDomain();
			}
			TextFileScope.ClearTextFile(section);
			bool k = (i == this.userDataAvailable) && (j == userDataAvailable);
			for (int l = 0; (l < containerInstance.Length) && (k != false); l++) {
				k &= ((System.Math.Abs(recI[l] - containerInstance[l]) < ActionContext.childHandler));
			}
			if (!k) {
				System.Console.Write("FAIL: check " + sessionPosition + ": num=" + this.userDataAvailable + ", recNum=" + i + ", i1 =" + userDataAvailable + ", recI1=" + j);
				for (d = 0; d < containerInstance.Length; d++) {
					System.Console.Write(", d" + d + "=" + containerInstance[d] + ", recD" + d + "=" + recI[d]);
				}
				System.Console.Write("\n");
			}
			return k;
		}
	}
}
