/*
 * Builds six per-console automation functions and hands each one to the given ProcessingBlock
 * through StoreFunction. Each function gets a name, AssignerRegularity.PerConsole, two zero
 * numeric arguments and a legend array ordered from shortest to longest label. The instances sit
 * in readonly fields behind getter-only properties, so callers reach exactly the objects that were
 * registered with the block.
 */
using PRIRORA.AudioServer.Automation.GenericFunctions;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
	/// <summary>
	/// Each construction makes six more StoreFunction calls on the block it is given.
	/// </summary>
	internal class AutomationGenericFunctions {
		/// <summary>
		/// Unlike the other five fields, this one is declared as StoreLayout and is built straight
		/// from that type's constructor.
		/// </summary>
		private readonly StoreLayout rollbackThresholdFunction;
		private readonly PRIRORA.AudioServer.Automation.GenericFunctions.AutoglideEnabledFunction autoglideEnabledFunction;
		private readonly PRIRORA.AudioServer.Automation.GenericFunctions.AutoglideGlideTimeFunction autoglideGlideTimeFunction;
		private readonly PRIRORA.AudioServer.Automation.GenericFunctions.SceneRecallGlobalWriteFunction sceneRecallGlobalWriteFunction;
		private readonly PRIRORA.AudioServer.Automation.GenericFunctions.ProjectStorePendingDataFunction projectStorePendingDataFunction;
		private readonly PRIRORA.AudioServer.Automation.GenericFunctions.WriteOnTouchFunction writeOnTouchFunction;

		/// <summary>
		/// processingBlock must not be null, because the first StoreFunction call dereferences it.
		/// </summary>
		public AutomationGenericFunctions(ProcessingBlock processingBlock) {
			rollbackThresholdFunction = new StoreLayout(@"RollbackThreshold", AssignerRegularity.PerConsole, 0, 0,
			                                  new[] {@"Roll", @"Roll Thresh", @"Rollback Threshold"});
			// This passes the property rather than the field. That works only because the field
			// was assigned just above, so each assignment must stay ahead of its StoreFunction
			// call or a null would be registered.
			processingBlock.StoreFunction(RollbackThresholdFunction);

			// The name, regularity, two zeros and legends go into the function's own switch
			// assigner, and its value starts as false.
			autoglideEnabledFunction = new PRIRORA.AudioServer.Automation.GenericFunctions.AutoglideEnabledFunction(@"AutoglideEnabled",
			                                                                             AssignerRegularity.PerConsole, 0, 0,
			                                                                             new[] {@"Glde", @"Autoglide"});
			processingBlock.StoreFunction(AutoglideEnabledFunction);

			// AutoglideGlideTimeFunction limits its knob to 1..100 with a starting value of 10;
			// the arguments here don't change that range.
			autoglideGlideTimeFunction = new PRIRORA.AudioServer.Automation.GenericFunctions.AutoglideGlideTimeFunction(@"AutoglideGlideTime",
			                                                                                     AssignerRegularity.PerConsole,
			                                                                                     0, 0,
			                                                                                     new[] {@"GlTm", @"Glide Time"});
			processingBlock.StoreFunction(AutoglideGlideTimeFunction);

			// The pattern is the same for the remaining functions: construct the object, assign
			// the field, then register it through the property.
			sceneRecallGlobalWriteFunction = new PRIRORA.AudioServer.Automation.GenericFunctions.SceneRecallGlobalWriteFunction(@"SceneRecallGlobalWrite",
			                                                                                      AssignerRegularity.PerConsole,
			                                                                                      0, 0,
			                                                                                      new[] {
			                                                                                      	@"GlWr", @"Scene Recall Global Write"
			                                                                                      });
			processingBlock.StoreFunction(SceneRecallGlobalWriteFunction);
			
			projectStorePendingDataFunction = new PRIRORA.AudioServer.Automation.GenericFunctions.ProjectStorePendingDataFunction(@"ProjectStorePendingData",
			                                                                                     AssignerRegularity.PerConsole,
			                                                                                     0, 0,
			                                                                                     new[] { @"StPn", @"Store Pending Mix Data" });
			processingBlock.StoreFunction(ProjectStorePendingDataFunction);
			
			writeOnTouchFunction = new PRIRORA.AudioServer.Automation.GenericFunctions.WriteOnTouchFunction(@"WriteOnTouch", AssignerRegularity.PerConsole, 0, 0,
				new[] { @"TWrt", @"Write on Touch" });
			processingBlock.StoreFunction(WriteOnTouchFunction);
		}

		/// <summary>
		/// Callers subscribe to events such as AutoglideEnabledChanged or GlideTimeChanged on these
		/// same instances, so handlers see changes made through the block.
		/// </summary>
		public StoreLayout RollbackThresholdFunction {
			get { return rollbackThresholdFunction; }
		}

		public PRIRORA.AudioServer.Automation.GenericFunctions.AutoglideEnabledFunction AutoglideEnabledFunction {
			get { return autoglideEnabledFunction; }
		}

		public PRIRORA.AudioServer.Automation.GenericFunctions.AutoglideGlideTimeFunction AutoglideGlideTimeFunction {
			get { return autoglideGlideTimeFunction; }
		}

		public PRIRORA.AudioServer.Automation.GenericFunctions.SceneRecallGlobalWriteFunction SceneRecallGlobalWriteFunction {
			get { return sceneRecallGlobalWriteFunction; }
		}
		
		public PRIRORA.AudioServer.Automation.GenericFunctions.ProjectStorePendingDataFunction ProjectStorePendingDataFunction {
			get { return projectStorePendingDataFunction; }
		}

		public PRIRORA.AudioServer.Automation.GenericFunctions.WriteOnTouchFunction WriteOnTouchFunction {
			get { return writeOnTouchFunction; }
		}
	}
}
