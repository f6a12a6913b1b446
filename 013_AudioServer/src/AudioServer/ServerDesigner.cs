/*
 * A switch function that allocates or frees one type of processing block on a path through its
 * PathFormatter. Input turns a switch event into an activate or deactivate request. Activate
 * carries it out. When function quick links are enabled and the request succeeds, the same request
 * is applied to linked paths. CheckDatabase recalculates input and output validity from the
 * current format and the block manager's free count. It runs at construction and again on every
 * manager change or format change event.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RalneRen.Platform;

namespace AudioServer
{
    class ServerDesigner : AssignerFunction
	{
		#region const and static members

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("BlockActivateAssignerFunction");

		private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;
		private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;
		private static readonly string[] legends = { "Alloc", "Allocate", "Process Allocate" };

		#endregion

		#region private readonly data members

		[NotNull]
		private readonly PathFormatter pathFormatter;

		private readonly Path.ProcessingBlockType blockType;
		private readonly BookmarkType pathManager;

		#endregion

		#region private constructor

		public ServerDesigner([NotNull] string name,
			AssignerRegularity regularity,
			int regular,
			int index,
			[NotNull] PathFormatter formatter,
			Path.ProcessingBlockType processingBlockType,
			[CanBeNull] BookmarkType manager)
			: base(name, regularity, regular, index,
				DisplayAs.Bar, null, InputValidity.RangeIsValid, OutputValidity.RangeIsValid, DisplayUnits.None)
		{
			AddLegends(legends);
			pathFormatter = formatter;
			blockType = processingBlockType;
			// The manager may be null; in that case nothing is subscribed and CheckDatabase
			// applies no block limit.
			pathManager = manager;

			if (pathManager != null)
			{
				pathManager.firstPath += OnManagerChanged;
			}

			pathFormatter.CopyPage.FormatChangedEvent += OnFormatChanged;
			CheckDatabase();
			CheckMenu();
		}

		#endregion

		#region private methods

		private void OnManagerChanged(object sender, EventArgs args)
		{
			CheckDatabase();
		}

        private void OnFormatChanged(FormatChangeType changeType)
		{
			CheckDatabase();
		}

		#endregion

		#region AssignerFunction overrides

		/// <summary>
		/// Called by the base class AssignerFunction when there is an event notification
		/// for one of the groups that it is assigned to.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			int? surfaceId = e.SurfaceId;

			// Stays null for non-switch events and for switch values other than the three handled,
			// so those events change nothing.
			bool? activate = default;
			if (e is SwitchValueEventArgs args)
			{
				if (args.SwitchValue == SwitchEventType.Pressed)
				{
					activate = true;
				}
				else if (args.SwitchValue == SwitchEventType.Released)
				{
					activate = false;
				}
				else if (args.SwitchValue == SwitchEventType.CurrentState)
				{
					// CurrentState reapplies the block's existing enabled state rather than
					// toggling it.
					activate = pathFormatter.EnableDomain(blockType);
				}
			}

			if (activate != null)
			{
				bool result = Activate(activate.Value);

				if (Options.Options.HasFunctionQuickLinks)
				{
					// Add / remove any related blocks of the same type (if any)
					if (result == true)
					{
                        // Linked paths come from every factory in QueueDictionary for this
                        // surface. They are de-duplicated, ordered by display number and mapped to
                        // formatters, with nulls dropped. The query is lazy and runs during the
                        // loop below.
                        IEnumerable<PathFormatter> availablePaths =
							Singleton<QueueDictionary>.Instance.InsertSymbol
								.SelectMany(factory => factory.UnregisterXmlFile(surfaceId, pathFormatter.CopyPage))
								.Distinct()
								.OrderBy(linkedPath => PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(linkedPath.Regularity, linkedPath.Regular))
								.Select(linkedPath => VectorList.IncreaseDeployment.BatchBuildComponent(linkedPath.Regularity, linkedPath.Regular))
								.Where(linkedFormatter => linkedFormatter != null);

						// Counts only linked activations that return false; a missing linked
						// function is traced but not counted.
						int failCount = 0;
						foreach (PathFormatter pathInfo in availablePaths)
						{
							ServerDesigner func = pathInfo.SearchBitmap(blockType);

							if (func != null)
							{
								if (func.Activate(activate.Value) == false)
								{
									failCount++;
								}
							}
							else
							{
								trace.TraceEvent(TraceEventType.Error, 0,
									"failed to find linked activate function for block type {0}",
									blockType);
							}
						}

						if (failCount > 0)
						{
							// For example, a failCount of 2 produces a message ending "for 2
							// Paths", while 1 gives "for 1 Path".
							var message = string.Format("Failed to allocate {0} processing for {1} Path{2}",
								blockType.ToDescription(), failCount, failCount > 1 ? "s" : string.Empty);

							StatusBar.SendMessage(new WarningMsgEventArgs(message));
						}
					}
				}
			}
		}

		/// <summary>
		/// Enabling returns the result of RegisterVector; disabling calls ConnectSelection and
		/// always reports success.
		/// </summary>
		private bool Activate(bool enable)
		{
			bool result = true;
			if (enable)
			{
				result = pathFormatter.RegisterVector(blockType);
			}
			else
			{
				pathFormatter.ConnectSelection(blockType);
			}

			return result;
		}

		#endregion

		#region public methods

		public void CheckDatabase()
		{
			Format currentFormat = pathFormatter.ToggleDrive();

			bool validOutput;
			bool validInput;

			// With no current format, both input and output are marked OutOfRange.
			if (currentFormat == null)
			{
				validInput = false;
				validOutput = false;
			}
			else
			{
				validOutput = true;

				if (pathManager == null || pathFormatter.DeletePackage == false)
				{
					// The manager doesn't use processing or there're no restrictions on activations
					validInput = true;
				}
				else
				{
					if (pathFormatter.EnableDomain(blockType))
					{
						// If this block is on, check that there are enough free blocks to enable it again
						validInput = pathManager.ReduceAction() >= currentFormat.NumComponents;
					}
					else
					{
						// Manager is off, so making an activation request is always valid
						validInput = true;
					}
				}
			}

			SetInputValidity(validInput ? InputValidity.RangeIsValid : InputValidity.OutOfRange);
			SetOutputValidity(validOutput ? OutputValidity.RangeIsValid : OutputValidity.OutOfRange);
		}

		public void CheckMenu()
		{
			bool enabled = pathFormatter.EnableDomain(blockType);

			// Sends ledOff while the block type is enabled and ledOn while it is disabled.
			SendToDisplays(enabled ? ledOff : ledOn);
		}
		#endregion
	}
}
