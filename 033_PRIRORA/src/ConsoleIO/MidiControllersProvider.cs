/*
 * Satisfies IHasMidiControllers by passing each index lookup straight to the AudioEngine
 * singleton's GetMidiController.
 */
using	System						;
using	PRIRORA.AudioEngineLib			;
using	PRIRORA.TalbeVik.IO				;

namespace	ConsoleIO
{
    sealed	internal	class	MidiControllersProvider	:	IHasMidiControllers
    {
        MidiController	IHasMidiControllers.GetMidiController(	Int32	index	)	=>
                AudioEngine	.	Instance	.	GetMidiController(	index	)	;
    }
}
