using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
	/// <summary>
	/// Visitor that traverses the hardware tree and finds sensors that meet
	/// the optional criteria. A SensorType, HardwareType, and name can be
	/// passed in and used as traversal criteria.
	/// </summary>
	public class FindSensorsVisitor : IVisitor
	{
		private string _name;

		private HardwareType? _hardwareType;

		private SensorType? _sensorType;

		/// <summary>
		/// A null criterion matches any sensor, so a visitor built with no arguments collects every
		/// sensor.
		/// </summary>
		public FindSensorsVisitor(string name = null, SensorType? sensorType = null, HardwareType? hardwareType = null)
		{
			Name = name;
			SensorType = sensorType;
			HardwareType = hardwareType;
			// Results build up across traversals, so reusing a visitor keeps earlier matches.
			Found = new List<ISensor>(); // Initialize holder for sensors after traversal is completed
		}

		public string Name
		{
			private get { return _name; }
			set { _name = value; }
		}

		public HardwareType? HardwareType
		{
			private get { return _hardwareType; }
			set { _hardwareType = value; }
		}

		public SensorType? SensorType
		{
			private get { return _sensorType; }
			set { _sensorType = value; }
		}

		public List<ISensor> Found { get; private set; }

		public void VisitComputer(IComputer computer)
		{
			computer.Traverse(this);
		}

		public void VisitHardware(IHardware hardware)
		{
			hardware.Traverse(this);
		}

		public void VisitSensor(ISensor sensor)
		{
			// Name matching is exact and case-sensitive.
			if (Name != null && Name != sensor.Name)
				return;

			// Every set criterion must match; the first mismatch skips the sensor.
			if (SensorType != sensor.SensorType && SensorType != null)
				return;

			if (HardwareType != sensor.Hardware.HardwareType && HardwareType != null)
				return;

			// Only ISensors that meet criteria (if any) are stored
			Found.Add(sensor);
		}

		/// <summary>
		/// Parameters are not collected, so nothing is done here.
		/// </summary>
		public void VisitParameter(IParameter parameter)
		{
		}
	}
}
