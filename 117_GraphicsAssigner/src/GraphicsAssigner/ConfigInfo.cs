/*
 * Maps a selectable target (a regularity and number plus an ID string) onto the control groups for
 * indexes start through end, and drives the status lights and output validity of a "CALL"
 * function. The constructor looks up those groups, starts a background thread running ResolveSet,
 * and registers listeners whose handlers store incoming values or light states and then call
 * UpdateAllOutput. When the target changes, UpdateExecutionFlow writes it into _stateList under
 * _lockResult and signals _updateEvent. The thread wakes, copies _stateList, builds a group ID and
 * applies it to every stored group. FormatDialog switches between a fixed target given at
 * construction and the target that follows the incoming values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AssignerGroups;

namespace GraphicsAssigner
{
	public class ConfigInfo
	{
		#region private fields

		/// <summary>
		/// Guards _stateList, which UpdateExecutionFlow writes on caller threads and ResolveSet
		/// copies on its own thread.
		/// </summary>
		private readonly object _lockResult = new object();

		private readonly List<ServerLayout> _networks;
		private readonly string _nameTarget;
		/// <summary>
		/// Taken around writes to _targetRID and _id. Monitor locks can be re-entered, so
		/// UpdateAllOutput can run inside this lock in FormatDialog and still reach the nested lock
		/// in ResolveInputPath.
		/// </summary>
		private readonly object _lockInput = new object();
		private readonly AutoEventAssignerControl _assignerParam;
		private readonly AutoEventAssignerControl _assignerStatus;
		private readonly AutoEventAssignerControl _assignerUserData;
		private readonly AutoEventAssignerControl _assignerIndicator;
		/// <summary>
		/// An AutoResetEvent releases one wait for each signal, and signals given while the thread
		/// is busy merge into one. A burst of changes therefore leads to one pass using the latest
		/// snapshot.
		/// </summary>
		private readonly AutoResetEvent _updateEvent = new AutoResetEvent(false);
		private RegularityRegularValueEventArgs _targetRID;
		private RegularityRegularValueEventArgs _configResource;
		private RegularityRegularValueEventArgs _headerHandle;
		private string _id;
		/// <summary>
		/// Fixed target that FormatDialog(true) puts in place of the live one.
		/// </summary>
		private readonly RegularityRegularValueEventArgs _activeEvent;
		private readonly FunctionGroupId _identifierHandle;
		private readonly string _configName;
		/// <summary>
		/// Set by the optional indicator listener; the constructor's applet argument goes to
		/// _producer, not here.
		/// </summary>
		private bool _applet;
		private bool _loadResource;
		private readonly bool _producer;
		private readonly EventTriggerSwitchAssignerFunction _assignerSession;
		private GroupOptions _stateList;
		/// <summary>
		/// While true, ResolveInputPath ignores new values, so the fixed target set by FormatDialog
		/// stays in effect.
		/// </summary>
		private bool _eventTriggerSwitchResource;
		private readonly bool _groupConfigurationSource;
		private readonly ConfigDesigner _controlGroup;

		#endregion

		#region definitions

		/// <summary>
		/// A struct, so Copy fills the worker's local variable with its own field values, separate
		/// from _stateList.
		/// </summary>
		private struct GroupOptions
		{
			public AssignerRegularity Assigner;
			public int Number;
			public string ID;
			public XmlFileResolver SelectorType;

			public void Copy(GroupOptions selector)
			{
				Assigner = selector.Assigner;
				Number = selector.Number;
				ID = selector.ID;
				SelectorType = selector.SelectorType;
			}
		}

		#endregion

		#region constructors

		public static readonly SeverityTraceSource _debugTraceSource = new SeverityTraceSource("TileMultiplePathSelectorGroupAssigner", true);

		private static readonly LedValueEventArgs _busyLedValue = new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Blank);
		private static readonly LedValueEventArgs _messageLedValue = new LedValueEventArgs(LedStatus.On, LedColourType.Yellow, LedColourType.Blank);
		private static readonly LedValueEventArgs _onLedValue = LedValueEventArgs.Off;

		/// <summary>
		/// With start 1 and end 4 the list gets four groups, for indexes 1 to 4. Any index with no
		/// group throws ArgumentException before the thread starts or any listener is registered.
		/// </summary>
		public ConfigInfo(string groupDevice, AssignerRegularity assigner, int start
			, int end, string baseId, string basePath, AssignerRegularity regularity, int firstRegular
			, bool lockStatus, NetworkFunctionId activityId, NetworkFunctionId statusId, NetworkFunctionId functionId
			, FunctionGroupId groupId = null, NetworkFunctionId indicatorId = null, ConfigDesigner designer = null
			, bool applet = false)
		{
			_producer = applet;
			// Falls back to PartitionStream.nextPropStore when no designer is passed, so
			// _controlGroup is used below without a null check.
			_controlGroup = designer ?? PartitionStream.nextPropStore;
			_networks = new List<ServerLayout>(1+end-start);
			for (var i = start; i <= end; i++)
			{
				var controlGroupId = new ControlGroupId(groupDevice, assigner, i, 0);
				var group = Singleton<GroupSite>.Instance.ExtractProject(controlGroupId);
				if (group == null)
				{
					_debugTraceSource.TraceEvent(TraceEventType.Error
		            	, 0, "TileMultiplePathSelectorGroupAssigner: Cannot find control group "
		                     + "{0}", controlGroupId);
		            throw new ArgumentException("TileMultiplePathSelectorGroupAssigner: Cannot find control group " + controlGroupId);
				}
				_networks.Add(group);
			}
			
			_configName = baseId;
			_identifierHandle = groupId;
			_nameTarget = basePath;
			
			_activeEvent = new RegularityRegularValueEventArgs(regularity, firstRegular);

			_eventTriggerSwitchResource = false;
			_applet = false;
			_loadResource = false;
			_groupConfigurationSource = lockStatus;
			_id = baseId;
			_targetRID = new RegularityRegularValueEventArgs();
			_configResource = new RegularityRegularValueEventArgs();
			_headerHandle = new RegularityRegularValueEventArgs();

			_assignerSession = new EventTriggerSwitchAssignerFunction(groupDevice + ".CallPath", AssignerRegularity.Stubfunc, 0, 0
				, new[] { "CALL" } // keywords
				, UpdatePlugin
				, null
				, null
				, null);
          
			var searchRuleStatementThread = new Thread(ResolveSet)
			{
				IsBackground = true,
				Name = $"TileMultiplePathSelectorGroupAssigner {groupDevice} Assign Thread"
			};
			ToolbarEventArgsServerLayout.UncheckMethod(searchRuleStatementThread);
			searchRuleStatementThread.Start();
			
			// When this event fires, the current target is published again.
			_controlGroup.wrapperDisposed += ResetOutput;
			
			_assignerParam = new AutoEventAssignerControl("Automatic", AssignerRegularity.InOutput, 0, 0);
			_assignerParam.DisplayChanged += ChangeInputPathAssigner;
			Assigner.TheAssigner.AssignById(_assignerParam, activityId, activityId.Location);
			
			_assignerStatus = new AutoEventAssignerControl("Automatic", AssignerRegularity.InOutput, 0, 0);
			_assignerStatus.DisplayChanged += ChangeResultAssigner;
			Assigner.TheAssigner.AssignById(_assignerStatus, statusId, statusId.Location);
			
			_assignerUserData = new AutoEventAssignerControl("Automatic", AssignerRegularity.InOutput, 0, 0);
			_assignerUserData.DisplayChanged += ModifyEncoder;
			Assigner.TheAssigner.AssignById(_assignerUserData, functionId, functionId.Location);
			
			// Without an indicator ID, ChangeStateAssigner never runs and _applet stays false.
			if (indicatorId != null)
			{
				_assignerIndicator = new AutoEventAssignerControl("Automatic", AssignerRegularity.InOutput, 0, 0);
				_assignerIndicator.DisplayChanged += ChangeStateAssigner;
				Assigner.TheAssigner.AssignById(_assignerIndicator, indicatorId, indicatorId.Location);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// True once a status value with a non-Null regularity has been stored.
		/// </summary>
		private bool AssertVerify
		{
			get
			{
				if (_headerHandle == null)
				{
					return false;
				}
				return _headerHandle.Regularity != AssignerRegularity.Null;
			}
		}

		private void ResetOutput(object sender, EventArgs e)
		{
			UpdateExecutionFlow();
		}

		/// <summary>
		/// Callback of the "CALL" function. It does nothing until AssertVerify holds. It shows the
		/// message light only when both _producer and _applet are set, and the busy light
		/// otherwise.
		/// </summary>
		private void UpdatePlugin()
		{
			if (AssertVerify)
			{
				_assignerParam.Send(_headerHandle);
				_assignerSession.SendToDisplays(_producer && _applet ? _messageLedValue : _busyLedValue);
			}
		}

		/// <summary>
		/// Calls that repeat the current mode return at once. When leaving fixed mode,
		/// UpdateAllOutput may publish while _id still holds the fixed path. The call after _id is
		/// restored publishes the target again with the right ID.
		/// </summary>
		public void FormatDialog(bool description)
		{
			if (_eventTriggerSwitchResource == description)
			{
				return;
			}
			_eventTriggerSwitchResource = description;

			if (_eventTriggerSwitchResource)
			{
				lock (_lockInput)
				{
					_targetRID = _activeEvent;
					_id = _nameTarget;
				}
				UpdateExecutionFlow();
			}
			else
			{
				lock (_lockInput)
				{
					UpdateAllOutput();
					_id = _configName;
				}
				UpdateExecutionFlow();
			}
		}

		/// <summary>
		/// Ignores values that are not RegularityRegularValueEventArgs, so a wrong event type
		/// leaves the stored value as it was.
		/// </summary>
		private void ChangeConfigurationObject(ValueEventArgs e, ref RegularityRegularValueEventArgs reg)
		{
			var ap = e as RegularityRegularValueEventArgs;
			if (ap == null || reg == null)
			{
				return;
			}

			reg = ap;
		}

		private void ResolveInputPath(RegularityRegularValueEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			// A value equal to the current target does not wake the thread.
			if (_targetRID.Equals(e))
			{
				return;
			}

			if (!_eventTriggerSwitchResource)
			{
				lock (_lockInput)
				{
					_targetRID = e;
				}
				UpdateExecutionFlow();
			}
		}

		/// <summary>
		/// Branches in priority order: _loadResource, then _applet, then
		/// !_groupConfigurationSource. Only the last branch feeds in the activity value
		/// (_configResource); the others use the status value. Validity is Triggered when
		/// _loadResource is set; otherwise it is Triggered only if AssertVerify holds, and
		/// Automatic if not.
		/// </summary>
		private void UpdateAllOutput()
		{
			var bufferStatus = AssertVerify ? OutputValidity.Triggered : OutputValidity.Automatic;
			
			if (_loadResource)
			{
				_assignerSession.SetOutputValidity(OutputValidity.Triggered, true);
				ResolveInputPath(_headerHandle);
			}
			else if(_applet)
			{
				_assignerSession.SetOutputValidity(bufferStatus, true);
				_assignerSession.SendToDisplays(_producer ? _messageLedValue : _onLedValue);
				ResolveInputPath(_headerHandle);
			}
			else if (!_groupConfigurationSource)
			{
				_assignerSession.SetOutputValidity(bufferStatus, true);
				_assignerSession.SendToDisplays(_onLedValue);
				ResolveInputPath(_headerHandle);
			}
			else
			{
				_assignerSession.SetOutputValidity(bufferStatus, true);
				_assignerSession.SendToDisplays(_onLedValue);
				ResolveInputPath(_configResource);
			}
		}

		private void ChangeInputPathAssigner(object sender, ValueEventArgs e)
		{
			ChangeConfigurationObject(e, ref _configResource);
			UpdateAllOutput();
		}

		private void ChangeResultAssigner(object sender, ValueEventArgs e)
		{
			ChangeConfigurationObject(e, ref _headerHandle);
			UpdateAllOutput();
		}

		private void ModifyEncoder(object sender, ValueEventArgs e)
		{
			var ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null)
			{
				return;
			}
			// Only LedStatus.On counts here, while ChangeStateAssigner treats any status other
			// than Off as set.
			_loadResource = ledValueEventArgs.LedStatus == LedStatus.On;
			UpdateAllOutput();
		}

		private void ChangeStateAssigner(object sender, ValueEventArgs e)
		{
			var ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null)
			{
				return;
			}
			_applet = ledValueEventArgs.LedStatus != LedStatus.Off;
			UpdateAllOutput();
			// The _loadResource branch of UpdateAllOutput sends no light value, so this turns the
			// light off when the indicator goes off.
			if (_producer && !_applet)
			{
				_assignerSession.SendToDisplays(_onLedValue);
			}
		}
		
		/// <summary>
		/// WaitOne with no timeout returns true, so the loop runs for the life of the thread. The
		/// thread is a background thread, so it does not keep the process alive.
		/// </summary>
		private void ResolveSet()
		{	
			ToolbarEventArgsServerLayout.UncheckMethod();
			GroupOptions groupOptions = new GroupOptions();
			while (_updateEvent.WaitOne())
			{				
				try
				{
					lock (_lockResult)
					{
						// Snapshot under the lock so the rest of the pass works on a stable copy.
						// _stateList is written under _lockResult, so this lock
						// excludes that writer.
						groupOptions.Copy(_stateList);
					}
						
					FunctionGroupId groupId;
					// A group ID is built from the snapshot only when SelectorType is default and
					// a regularity is set; otherwise the groupId passed to the constructor is
					// used.
					if (groupOptions.SelectorType == default(XmlFileResolver) && groupOptions.Assigner != AssignerRegularity.Null) //check its a group settings message and not a blank one
					{
						groupId = new FunctionGroupId(groupOptions.ID, groupOptions.Assigner, groupOptions.Number, 0);
					}
					else
					{
						groupId = _identifierHandle;
					}
						
					// A null ID occurs only when the fallback groupId was not given.
					if (groupId == null)	// if the group is null, deselect 
					{						
						foreach (var t in _networks)
						{
							Singleton<GroupSite>.Instance.AttachMenuItem(t);
						}
					}
					else
					{
						// valid group id, find and select the group
						var group = Singleton<GroupSite>.Instance.AllocatePlugin(groupId);
						
						if (group != null)
						{
							foreach (var t in _networks)
							{
								Singleton<GroupSite>.Instance.ExtractTreeNode(t, group);
							}
						}
						else
						{
							// An ID with no matching group is logged, and the stored groups are
							// left unchanged.
							_debugTraceSource.TraceEvent(TraceEventType.Error
								, 0, "Failed to find FunctionGroup {0}", groupId);
						}
					}
				}
				catch(Exception exc)
				{
					_debugTraceSource.TraceEvent(TraceEventType.Error, 0, exc.Message);
				}
			}
		}
		
		#endregion

		private void UpdateExecutionFlow()
		{
			lock (_lockResult)
			{
				_stateList.Assigner = _targetRID.Regularity;
				_stateList.Number = _targetRID.Regular;
				_stateList.ID = _id;
				_stateList.SelectorType = _eventTriggerSwitchResource ? XmlFileResolver.nextPropStore : _controlGroup.EnableState;
			}
			
			// Signalled after the lock is released, so the woken thread can take the lock at once.
			_updateEvent.Set();
		}
	}
}
