/*
 * Abstract driver factory base that reports the classification given to its constructor and the
 * generic argument T0 as its device type.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace BlacklightIIBridge.Driver {
	internal abstract class AssistantEditor<T0> : DeviceDriverFactory {
		private readonly DanteDeviceClassification previousKeywords;
		/// <summary>
		/// MEF fills this import after construction, so it is still null inside derived
		/// constructors.
		/// </summary>
		[Import] protected ResourceImporter urlInstance;

		protected AssistantEditor(DanteDeviceClassification previousKeywords) {
			this.previousKeywords = previousKeywords;
		}

		public override DanteDeviceClassification DeviceClassification { get { return previousKeywords; } }
		public override Type DeviceType { get { return typeof (T0); } }
	}
}
