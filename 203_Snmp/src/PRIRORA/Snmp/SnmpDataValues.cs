/*
 * Exposes health-monitor data and settings to an SNMP agent. The table value classes hold a fixed
 * value chosen at construction. The two converters read DataCache on every SNMP get and answer
 * NoSuchObject when no usable entry exists. StoragePercentageTable builds a two-column table from
 * a cached float array each time it is read. The last two classes are assigner-backed settings for
 * the authentication protocol and the SNMP enable switch, each stored through
 * ConsoleStorageGenericStorage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// Read-only scalar that wraps an integer in an Integer32 once, at construction. Its setter
	/// throws AccessFailureException, so an SNMP SET on this OID is refused.
	/// </summary>
	public class TableIntegerValue : ScalarObject
	{
		private readonly ISnmpData _data;

		public TableIntegerValue(string oid, int value)
			: base(oid)
		{
			_data = new Integer32(value);
		}

		public override ISnmpData Data
		{
			get
			{
				return _data;
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}

	/// <summary>
	/// Read-only scalar holding an OctetString built once from the text. Writes are refused with
	/// AccessFailureException.
	/// </summary>
	public class TableStringValue : ScalarObject
	{
		private readonly ISnmpData _data;

		public TableStringValue(string oid, string text)
			: base(oid)
		{
			_data = new OctetString(text);
		}

		public override ISnmpData Data
		{
			get
			{
				return _data;
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}

	public class TableSysHealthStatusValue : ScalarObject
	{
		private readonly ISnmpData _data;

		public TableSysHealthStatusValue(string oid, SysHealthStatus response)
			: base(oid)
		{
			// Stores the enum's underlying integer, so SNMP clients see the numeric
			// SysHealthStatus code rather than its name.
			_data = new Integer32((int)response);
		}


		public override ISnmpData Data
		{
			get
			{
				return _data;
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}

namespace PRIRORA.Snmp
{
	/// <summary>
	/// Live integer scalar: each read looks up the cache entry for the configured
	/// SysHealthInfoType, so answers follow the latest cached value without rebuilding the object.
	/// </summary>
	internal sealed class DirectoryHelperDriveConverter : ScalarObject
	{
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SnmpIntResponse", SourceLevels.Information);
		private readonly SysHealthInfoType _operationType;
		/// <summary>
		/// Static, so one throttler limits warnings across every instance of this class, not per
		/// OID.
		/// </summary>
		private static readonly HotThrottler HotThrottler = new HotThrottler(0.05, 1000u, 0.5);

		public DirectoryHelperDriveConverter(string name, SysHealthInfoType operationType)
			: base(new ObjectIdentifier(name))
		{
			_operationType = operationType;
		}

		public override ISnmpData Data
		{
			get
			{
				SysHealthDataType readCacheData = DataCache.Instance.GetCachedData(_operationType);
				// Only SysHealthIntData yields a value. Every other case falls through to
				// NoSuchObject.
				if (readCacheData is SysHealthIntData)
				{
					return new Integer32((readCacheData as SysHealthIntData).IntValue);
				}
				else if (readCacheData is SysHealthErrorData)
				{
					if (!HotThrottler.ShouldThrottle())
					{
						TraceSource.TraceEvent(
						TraceEventType.Warning,
						0,
						$"Cached data for request '{_operationType}' had error '{(readCacheData as SysHealthErrorData).ErrorString}'");
					}
				}
				else if (readCacheData != null)
				{
					if (!HotThrottler.ShouldThrottle())
					{
						TraceSource.TraceEvent(
						TraceEventType.Warning,
						0,
						$"Cached data for request '{_operationType}' was unknown type '{readCacheData.GetType()}'");
					}
				}
				// Reached for error data, unknown data types and a null entry. The null case is
				// not logged.
				return new NoSuchObject();
			}
			set
			{
				throw new AccessFailureException();
			}
		}
	}

	/// <summary>
	/// Same lookup as DirectoryHelperDriveConverter, but it accepts only SysHealthStatusData and
	/// returns its Status as an integer. It keeps its own static throttler and trace source.
	/// </summary>
	internal sealed class ProjectHelperDriveConverter : ScalarObject
	{
		private readonly SysHealthInfoType _operationType;
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SnmpSysHealthStatusResponse", SourceLevels.Information);
		private static readonly HotThrottler HotThrottler = new HotThrottler(0.05, 1000u, 0.5);

		public ProjectHelperDriveConverter(string name, SysHealthInfoType operationType)
			: base(new ObjectIdentifier(name))
		{
			_operationType = operationType;
		}

		public override ISnmpData Data
		{
			get
			{
				SysHealthDataType readCacheData = DataCache.Instance.GetCachedData(_operationType);
				if (readCacheData is SysHealthStatusData)
				{
					return new Integer32((int)(readCacheData as SysHealthStatusData).Status);
				}
				else if (readCacheData is SysHealthErrorData)
				{
					if (!HotThrottler.ShouldThrottle())
					{
						TraceSource.TraceEvent(
						TraceEventType.Warning,
						0,
						$"Cached data for request '{_operationType}' had error '{(readCacheData as SysHealthErrorData).ErrorString}'");
					}
				}
				else if (readCacheData != null)
				{
					if (!HotThrottler.ShouldThrottle())
					{
						TraceSource.TraceEvent(
						TraceEventType.Warning,
						0,
						$"Cached data for request '{_operationType}' was unknown type '{readCacheData.GetType()}'");
					}
				}
				return new NoSuchObject();
			}
			set
			{
				throw new AccessFailureException();
			}
		}
	}
}

namespace PRIRORA.Snmp
{
	/// <summary>
	/// Table rebuilt on each read from the cached float array for the request type. Column .1 holds
	/// the drive entries and column .2 holds the percentages, with rows numbered from 1.
	/// </summary>
	public class StoragePercentageTable : TableObject
	{
		private readonly string _objectIdentifier;
		private readonly SysHealthInfoType _requestType;

		public StoragePercentageTable(string objectIdentifier, SysHealthInfoType requestType)
		{
			_objectIdentifier = objectIdentifier;
			_requestType = requestType;
		}
		
		protected override IEnumerable<ScalarObject> Objects
		{
			get
			{
				List<ScalarObject> returnValue = new List<ScalarObject>();
				// The as cast yields null for a missing entry or another data type, and the table
				// is then empty.
				var percentageCacheData = DataCache.Instance.GetCachedData(_requestType) as SysHealthFloatArrayData;
				if (percentageCacheData != null)
				{
					int driveCount = percentageCacheData.ReadonlyFloatArray.Count();
					for (int driveIndex = 0; driveIndex < driveCount; driveIndex++)
					{
						int listIndex = driveIndex + 1;
						// The row suffix is one-based, but the stored value is the zero-based
						// driveIndex. For example, row .1.1 returns 0.
						returnValue.Add(new TableIntegerValue($"{_objectIdentifier}.1.{listIndex}", driveIndex));
					}
					for (int driveIndex = 0; driveIndex < driveCount; driveIndex++)
					{
						int listIndex = driveIndex + 1;
						// The cast truncates toward zero. For example, 0.456f becomes 45.6, which
						// returns 45.
						returnValue.Add(new TableIntegerValue($"{_objectIdentifier}.2.{listIndex}", (int)(percentageCacheData.ReadonlyFloatArray[driveIndex] * 100f)));
					}
				}
				return returnValue;
			}
		}
	}

	public class SnmpAuthProtocolGenericFunction : EnumGenericFunction<SnmpAuthenticationProtocol>
	{
		private SnmpAuthenticationProtocol _snmpAuthenticationProtocol;

		public SnmpAuthProtocolGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
			SnmpAuthenticationProtocol initialValue, string[] legends)
			: base(EnumValueEventArgs<SnmpAuthenticationProtocol>.GetEnumValueEventArgs(initialValue), null, false)
		{
			// Remembers the last applied protocol so that UpdateHardware can detect real changes.
			_snmpAuthenticationProtocol = initialValue;

			SetFunctions(new EnumGenericAssignerFunction<SnmpAuthenticationProtocol>(name, regularity, regular, index, legends, this,
				DisplayAs.DisplayAsEnum), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
		}

		public void ForceLoad()
		{
			(GenericStorage as ConsoleStorageGenericStorage)?.ForceLoad();
		}

		/// <summary>
		/// Public delegate field that callers assign. It is invoked only after the protocol
		/// actually changes.
		/// </summary>
		public Action OnUpdated;

		protected override void UpdateHardware()
		{
			// If the new value equals the stored one, nothing is updated and OnUpdated is not
			// raised, so repeated assignments of the same protocol are ignored.
			SnmpAuthenticationProtocol nextAuthenticationProtocol = CurrentEnumValue.EnumValue;
			if(nextAuthenticationProtocol != _snmpAuthenticationProtocol)
			{
				_snmpAuthenticationProtocol = nextAuthenticationProtocol;
				OnUpdated?.Invoke();
			}
		}
	}

	public sealed class SnmpEnableFunction : BoolGenericFunction
	{
		/// <summary>
		/// The switch starts out False until storage or the assigner sets it.
		/// </summary>
		static readonly BoolValueEventArgs ForceValue = BoolValueEventArgs.False;
		static readonly string[] ForceLegends = new string[] { "Enbl", "Snmp Enabled" };

		public SnmpEnableFunction(string name, AssignerRegularity regularity, int regular, int index)
			: base(ForceValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity,
				regular, index, ForceLegends, (GenericFunction)this),
				new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));

			// On hosts without SNMP support, the value is forced to False and the assigner
			// function is marked invalid. The cast assumes SwitchGenericAssignerFunction derives
			// from DisableableAssignerFunction.
			if (!ProcessUtil.SupportsSnmp)
			{
				// do not start SNMP service if the host does not support SNMP.
				SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
				((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(false);
			}
		}

		public void ForceLoad()
		{
			(GenericStorage as ConsoleStorageGenericStorage)?.ForceLoad();
		}

		/// <summary>
		/// Left empty, so a value change does nothing inside this class.
		/// </summary>
		protected override void UpdateHardware()
		{
		}
	}
}
