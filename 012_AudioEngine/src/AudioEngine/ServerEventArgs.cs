/*
 * Holds a list of four-value stages plus an output gain, a route and an on/off flag, and sends
 * them to a peer in PathDesigner messages through idInstance. Setters store a value under the
 * nameHandle lock and push it at once. LoadAspect only stores, so stage values go out on the next
 * CopyLine or GenerateTeltanex. ClosePage fetches the peer's copy and compares it field by field,
 * and subclasses change the gain that is sent by overriding DisableContext.
 */
using System.Collections.Generic;
using System;

namespace AudioEngine
{
	public abstract class ServerEventArgs : NetworkManager, ActionEventArgs, MenuStream
	{
		public int RegisterFile
		{
			get { return midiOutVelocity; }
		}

		public override void ConnectTeltanex()
		{
			// Only local state is reset here; nothing is sent until a later CopyLine or setter
			// call.
			previousUserData = 0;
			SetURL = false;

			foreach (SelectionCollection x in urlSet)
			{
				x.RebuildStore();
			}

			keywords = 1.0;

		}
		public override void CopyLine()
		{
			lock (nameHandle)
			{
				// Writes SplitTreeNode, containerInstance, the flag, the route, four values per
				// stage and then the gain, so changing the order of these writes changes the
				// message layout.
				PathDesigner designer = PathDesigner.ShowDockingPane(session, 8192);

				designer.HideXmlFile(SplitTreeNode);
				designer.SelectDevice(containerInstance);
				designer.SelectDevice(SetURL);
				designer.HideXmlFile(previousUserData);

				foreach (SelectionCollection x in urlSet)
				{
					designer.CloseMethod(x.A);
					designer.CloseMethod(x.B);
					designer.CloseMethod(x.C);
					designer.CloseMethod(x.D);
				}

				designer.CloseMethod(DisableContext());

				designer.SearchPackage();
				idInstance.DisconnectBookmark(designer, false);
			}
		}
		/// <summary>
		/// Sends only the stages and the gain under CC_DEVICE_ID, without the flag or the route. It
		/// takes no lock itself, and both callers shown call it inside lock (nameHandle).
		/// </summary>
		protected void GenerateTeltanex()
		{
			PathDesigner designer = PathDesigner.ShowDockingPane(CC_DEVICE_ID, 8192);

			designer.HideXmlFile(SplitTreeNode);

			foreach (SelectionCollection x in urlSet)
			{
				designer.CloseMethod(x.A);
				designer.CloseMethod(x.B);
				designer.CloseMethod(x.C);
				designer.CloseMethod(x.D);
			}

			designer.CloseMethod(DisableContext());

			designer.SearchPackage();
			idInstance.DisconnectBookmark(designer, false);
		}
		public bool QuoteToolbox
		{
			set
			{
				lock (nameHandle)
				{
					SetURL = value;
					HideDisk(childColor, SetURL);
				}
			}
		}
		public void LoadAspect(int childHandler, double sessionPosition, double idInstance, double userDataAvailable, double containerInstance, double nameHandle)
		{
			// this.nameHandle is needed because the parameter nameHandle hides the lock field.
			lock (this.nameHandle)
			{
				urlSet[childHandler].A = sessionPosition;
				urlSet[childHandler].B = idInstance;
				urlSet[childHandler].C = userDataAvailable;
				urlSet[childHandler].D = containerInstance;
			}
		}


		public double ToggleNetwork
		{
			set
			{
				lock (nameHandle)
				{
					keywords = value;
					GenerateTeltanex();
				}
			}
		}

		/// <summary>
		/// CopyLine, GenerateTeltanex and ClosePage all use this result, so an override changes
		/// what is sent and what is checked.
		/// </summary>
		protected virtual double DisableContext()
		{
			return keywords;
		}

		internal bool ClosePage()
		{
			PathDesigner designer = PathDesigner.ShowDockingPane(managerShortcut, 8192);

			designer.HideXmlFile(SplitTreeNode);
			designer.SearchPackage();

			TextFileScope file = idInstance.ExtractToolbar(designer, false);
			if (file == null)
				return false;

			int num = file.ChangeDrive();
			// If the first reply value differs from SplitTreeNode, the reply is released and the
			// check fails before any stage is read.
			if (num != SplitTreeNode)
			{
				System.Console.WriteLine("" + ("FAIL: check " + nextName) + " coeffs: Num=" + SplitTreeNode + ", recNum=" + num);
				TextFileScope.ClearTextFile(file);
				return false;
			}

			for (int i = 0; i < urlSet.Count; ++i)
			{
				double A = file.ChangeDomain();
				double B = file.ChangeDomain();
				double C = file.ChangeDomain();
				double D = file.ChangeDomain();

				// double.Equals is exact, so each value must come back unchanged; unlike ==, it
				// treats NaN as equal to NaN.
				if (!A.Equals(urlSet[i].A) || !B.Equals(urlSet[i].B) || !C.Equals(urlSet[i].C) || !D.Equals(urlSet[i].D))
				{
					System.Console.WriteLine("" + ("FAIL: check " + nextName) + " coeffs: Num=" + SplitTreeNode + " BiquadNum=" + i + ", A=" + urlSet[i].A + ", recA=" + A + ", B=" + urlSet[i].B + ", recB=" + B + ", C=" + urlSet[i].C + ", recC=" + C + ", D=" + urlSet[i].D + ", recD=" + D);
					TextFileScope.ClearTextFile(file);
					return false;
				}
			}

			double E = file.ChangeDomain();
			if (!E.Equals(DisableContext()))
			{
				System.Console.WriteLine("" + ("FAIL: check eq coeffs: Num=" + SplitTreeNode + ", outputGain=" + DisableContext() + ", recCombinedE=" + E));
			}

			// The reply is released here on the success path; early returns release it before returning.
			TextFileScope.ClearTextFile(file);

			return true;
		}


		public override bool FormatPartition()
		{
			// Each && stops at the first failure, so ClosePage, which sends a request, runs only
			// when all three scalar checks pass.
			bool ok = CleanSymbol(managerList, (nextName + " used"), containerInstance);
			ok = ok && ReplaceDomain(windowHeader, (nextName + " input route"), previousUserData);
			ok = ok && CleanSymbol(optionsInitialized, (nextName + " inState"), SetURL);
			return ok && ClosePage();
		}
		protected ServerEventArgs(ContextDictionary childHandler, int sessionPosition, int idInstance, int userDataAvailable, int containerInstance, int nameHandle, int firstVersion, int nameLength, int namesList, int firstOptions, int activeCancel, int idMap, string dataMap)
			: base(childHandler, sessionPosition, firstOptions, userDataAvailable)
		{

			nextName = dataMap;
			// idInstance sets the stage count: ToolbarDictionary passes 16 and gets 16 stages.
			midiOutVelocity = idInstance;
			urlSet = new List<SelectionCollection>();
			for (int i = 0; i < midiOutVelocity; ++i)
			{
				urlSet.Add(new SelectionCollection());
			}

			session = containerInstance;
			managerList = nameHandle;
			optionsInitialized = firstVersion;
			childColor = nameLength;
			windowHeader = namesList;
			managerShortcut = activeCancel;
			CC_DEVICE_ID = idMap;
		}
		private readonly int session;
		private readonly int managerList;
		private readonly int optionsInitialized;
		private readonly int childColor;
		private readonly int windowHeader;
		private readonly int managerShortcut;
		private readonly int CC_DEVICE_ID;

		private readonly List<SelectionCollection> urlSet;
		private readonly int midiOutVelocity;
		private bool SetURL;
		private double keywords;
		private readonly string nextName;
	}
}
