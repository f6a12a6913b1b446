namespace PRIRORA.ConsoleIO {
    /// <summary>
    /// Explicit int values; keep existing numbers unchanged and add new entries with new values.
    /// </summary>
    public enum SubHostID : int {
		Analogue = 0,
		Rensavia = 1,
		Gpi = 2,
		Channel = 3,
		DryChannel = 4,
		Aux = 5,
		DryAux = 6,
		Stem = 7,
		DryStem = 8,
		Master = 9,
		DryMaster = 10,
		Vca = 11,
		EffectsRack = 12,
		Talkback = 13,
		SoloChannel = 14,
		MatrixChannel = 15,
		Matrix = 16,
		Madi = 17, // also known as "DigitalIo"
		Blacklight = 18,
		EffectsLoop = 19,
		Scene = 20,
		Midi = 21, // Midi in DSP Subsystem
		Dante = 22, // Dante Audio via Ultimo Ultra DSP and eTile DSP SubSystems
		GpioLogicBlock = 23, // User Defined Logic Blocks for GPIO, e.g. parallel maintained, and, or, exclusive or, etc.
		TrackBus = 24, // ALC Track Outputs

		// ALC Outputs
		MixMinus = 25,
		AflBus = 26,
		PflBus = 27,
		ToneBus = 28,
		IdentBus = 29,
		StudioMonitor = 30,
		MonitorSection = 31,
		Event = 32, // All ALC Event objects
		IpMidi = 33,
		ExternalGpi = 34,
		ExternalMidi = 35,
		SignalSwitcher = 36,
		VirtualGpio = 37,
	}
}
