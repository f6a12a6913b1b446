using System;
using System.CodeDom.Compiler;
using DspIO;
using PRIRORA.StatusBarLib;

namespace AudioEngine {
	/// <summary>
	/// An AddinEventArgs object allows us to setup and send addin property changes between the AudioEngine and DSP code
	/// </summary>
	public class AddinEventArgs : MemoryEventArgs, DirectoryContext, ClientOptions {
		/// <summary>
		/// Sentinel default for the sample rate until a real rate is written.
		/// </summary>
		public const double idSet = 99999d;
		private int timerInstance;

		private bool idHandle;
		private double nextTimer;
		private float userDataInitialized;
		private float cancelInitialized;
		private float activeData;
		private float currentOptions;
		private bool categoryAvailable;

		/// <summary>AddinEventArgs constructor</summary>
		public AddinEventArgs(ComponentSerializer owner, int memoryOffset) : base (owner, memoryOffset) { CheckProject (); }

		/// <summary>Sets parameter values to initial defaults</summary>
		public override void CheckProject() {
			// Routes the input to the syncObjectCache block, which is offset zero in both layouts.
			timerInstance = ResourceQueue.syncObjectCache;
			idHandle = false;
			nextTimer = AddinEventArgs.idSet;
			userDataInitialized = 0.0f;
			cancelInitialized = 0.0f;
			activeData = 0.0f;
			categoryAvailable = false;
			// Output gain starts at 1.0 while the other gains start at zero; a factor of one would
			// leave the signal unchanged.
			currentOptions = 1.0f;
		}

		/// <summary>Register this object with an owner</summary>
		/// <param name="owner">a ComponentSerializer object</param>
		public override void AttachAddin(ComponentSerializer owner) {
			// The engine reads these values positionally, so the write order must stay in step
			// with the fields the engine expects under id 3400.
			ImageHelper allowAnyone;
			lock (filterInitialized) {
				allowAnyone = ImageHelper.PrintStub(3400, 128);
				allowAnyone.ExitActivator (ExitDatabase);
				allowAnyone.UncheckMethod (firstName);
				allowAnyone.UncheckMethod (this.idHandle);
				allowAnyone.ExitActivator (timerInstance);
				// The sample rate is kept as a double but sent as a float.
				allowAnyone.NavigateDialog ((float)nextTimer);
				allowAnyone.NavigateDialog (userDataInitialized);
				allowAnyone.NavigateDialog (cancelInitialized);
				allowAnyone.NavigateDialog (activeData);
				allowAnyone.UncheckMethod (categoryAvailable);
				allowAnyone.NavigateDialog (currentOptions);
				owner.RemoveResource(allowAnyone, false);
			}
		}

		/// <summary>How many Object Properties there are</summary>
		public override int RemoveCondition => 1;

		/// <summary>How many Control Properties there are</summary>
		public override int CheckFunction => 2;

		/// <summary>How to change the address of this Object</summary>
		public override void SelectEditor (int linkID, int address) {
			// Every write takes the same lock as AttachAddin so a snapshot never sees half-updated
			// state.
			lock (filterInitialized) {
				timerInstance = address;
				ClearStore (3406, timerInstance);
			}
		}

		/// <summary>How to use the address of this Object</summary>
		public override int DisconnectPath (int linkID) {
			int p;
			lock (filterInitialized) {
				p = timerInstance;
			}
			return p;
		}

		/// <summary>How to get the number of a property</summary>
		public override int RemoveProcess (int linkID) {
			// linkID 0 selects the childLine block and any other value selects keywordsPosition;
			// each is offset by this object's ExitDatabase.
			int propPathStart = linkID == 0 ? ResourceQueue.childLine : ResourceQueue.keywordsPosition;
			return propPathStart + this.ExitDatabase;
		}

		/// <summary>This property is an object-valued Online parameter</summary>
		public bool FormatForm {
			set {
				lock (filterInitialized) {
					idHandle = value;
					OpenToolbox (3404, idHandle);
				}
			}
		}

		/// <summary>This property is an object-valued Sample Rate parameter</summary>
		double ClientOptions.UpdateMethod {
			set {
				lock (filterInitialized) {
					nextTimer = value;
					// Narrowed to float for the engine, so precision beyond float is lost on the
					// wire.
					CheckCondition (3416, (float)nextTimer);
				}
			}
		}

		/// <summary>This property is an object-valued Gain parameter</summary>
		public float IncreaseTeltanex {
			set {
				lock (filterInitialized) {
					userDataInitialized = value;
					CheckCondition (3408, userDataInitialized);
				}
			}
		}

		/// <summary>This property is an object-valued Amount parameter</summary>
		public float OpenMethod {
			set {
				lock (filterInitialized) {
					cancelInitialized = value;
					CheckCondition (3410, cancelInitialized);
				}
			}
		}

		/// <summary>This property is an object-valued Speed parameter</summary>
		public float FormatImage {
			set {
				lock (filterInitialized) {
					activeData = value;
					CheckCondition (3412, activeData);
				}
			}
		}

		/// <summary>This property is an object-valued Invert parameter</summary>
		public bool ListLine {
			set {
				lock (filterInitialized) {
					categoryAvailable = value;
					OpenToolbox (3414, categoryAvailable);
				}
			}
		}

		/// <summary>This property is an object-valued Output Gain parameter</summary>
		public float ToggleImage {
			set {
				lock (filterInitialized) {
					currentOptions = value;
					CheckCondition (3418, currentOptions);
				}
			}
		}

		/// <summary>Fills a SettingsHolder object with the current state of the Object</summary>
		public override bool SortOptions (FormSite nextEditor) {
			bool retVal = true;
			// Ids here are the setter ids plus one, for example 3404 becomes 3405 and 3418 becomes
			// 3419; the && short-circuits, so the first failure skips the remaining writes.
			retVal = retVal && JoinLine (nextEditor, 3403, "Transient Shaper used", firstName);
			retVal = retVal && RebuildTemplate (nextEditor, 3407, "Transient Shaper input route", timerInstance);
			retVal = retVal && JoinLine (nextEditor, 3405, "Transient Shaper inState", idHandle);
			retVal = retVal && CopyCommand (nextEditor, 3417, "Transient Shaper sample rate", (float)nextTimer);
			retVal = retVal && CopyCommand (nextEditor, 3409, "Transient Shaper gain", userDataInitialized);
			retVal = retVal && CopyCommand (nextEditor, 3411, "Transient Shaper amount", cancelInitialized);
			retVal = retVal && CopyCommand (nextEditor, 3413, "Transient Shaper speed", activeData);
			retVal = retVal && JoinLine (nextEditor, 3415, "Transient Shaper invert", categoryAvailable);
			retVal = retVal && CopyCommand (nextEditor, 3419, "Transient Shaper output gain", currentOptions);
			return retVal;
		}
	}
}
