namespace PRIRORA.TalbeVik.IO
{
        

        

        /// <summary>Contract for an object with applicable MIDI controllers.</summary>
        public interface IHasMidiControllers
        {
                /// <summary>Gets a MIDI controller object by index.</summary>
                /// <param name="index">Zero-based index of the object.</param>
                /// <returns>The MIDI controller.</returns>
                MidiController GetMidiController(int index);
        }
        
}
