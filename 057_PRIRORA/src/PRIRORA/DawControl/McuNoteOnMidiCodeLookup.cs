using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// This class transforms a McuMidiCodeDictionary into an internal data structure which provides support to quickly look up related pieces of data like how many
    /// specific indexes might apply to a given midi note code, and the reverse lookup (looking up a specific midi code given a message and channel).
    /// The class gets the full details of which IDCs to create from the McuMidiCodeDictionary class which contains all the available information.
    /// </summary>
    public class McuNoteOnMidiCodeLookup
    {
        private readonly McuMidiCodeDictionary midiCodeDictionary;
        private readonly McuMidiCodeDictionary additionalMidiCodeDictionary;
        private readonly Dictionary<int, ControlMessageAndIndex> noteControlMap = new Dictionary<int, ControlMessageAndIndex>();
        private Dictionary<ControlMessageAndIndex, int> reverseNoteControlMap = new Dictionary<ControlMessageAndIndex, int>();
        private readonly Dictionary<DawControlMessage, bool?> tallyExpectations = new Dictionary<DawControlMessage, bool?>();
        /// <summary>
        /// These controls use eight consecutive notes, one per strip, starting at the dictionary's
        /// note value.
        /// </summary>
        private static readonly Dictionary<DawControlMessage, int> MultiNoteIndeces = new Dictionary<DawControlMessage, int>
        {
            {DawControlMessage.RecReady, 8},
            {DawControlMessage.Solo, 8},
            {DawControlMessage.Cut, 8},
            {DawControlMessage.Select, 8},
            {DawControlMessage.ChVSel, 8},
            {DawControlMessage.Touched, 8},
            {DawControlMessage.McuUnknown1, 8},
        };

        /// <summary>
        /// If the secondDictionary param is null, then we only use the initial dictionary (a classic MCU message set), otherwise, if we have both, we generate a combined
        /// dictionary - an experimental feature
        /// </summary>
        public McuNoteOnMidiCodeLookup(McuMidiCodeDictionary defaultMidiCodeDictionary, McuMidiCodeDictionary additionalMidiCodeDictionary = null)
        {
            midiCodeDictionary = defaultMidiCodeDictionary;
            this.additionalMidiCodeDictionary = additionalMidiCodeDictionary;
            SetupLookupMap();
            SetupReverseLookupMap();
        }

        /// <summary>
        /// Given a reported MIDI Note On value, return a ControlMessageAndIndex for it.
        /// This information is used by the next layer of the application, and the resulting action is passed on.
        /// </summary>
        /// <param name="noteOnValue"></param>
        /// <returns></returns>
        public ControlMessageAndIndex GetControlMessageForNoteOnValue(int noteOnValue)
        {
            // Returns null for a note that belongs to no control.
            return noteControlMap.TryGetValue(noteOnValue, out var result) ? result : null;
        }

        /// <summary>
        /// Given a DawControlMessage type and a channel number (for things like vPot/button groups)
        /// return the equivalent MIDI NoteOn message value.
        /// This information is used then sent up to the external DAW for action.
        /// </summary>
        public int GetMidiNoteOnValueFromControlMessageAndChannel(DawControlMessage message, int channel, out bool? tallyExpected)
        {
            ControlMessageAndIndex ctrl = new ControlMessageAndIndex(message, channel);
            if (reverseNoteControlMap.TryGetValue(ctrl, out var midiCode))
            {
                // The tally expectation is stored per message type, not per index, so all strips
                // of a group share it.
                tallyExpectations.TryGetValue(message, out tallyExpected);
                return midiCode;
            }
            tallyExpected = null;
            // int.MaxValue means no mapping; callers test for this sentinel rather than null.
            return int.MaxValue;
        }

        /// <summary>
        /// Convert a dictionary containing DawControlMessage to MidiMessage values into a dictionary which returns
        /// a structure containing a DawControlMessage and index, given (amongst other details) a Midi value.
        /// </summary>
        private void SetupLookupMap()
        {
            foreach (DawControlMessage type in Enum.GetValues(typeof(DawControlMessage)))
            {
                int midiValue = GetMidiValue(type, out var tallyExpected);
                if (midiValue != int.MaxValue)
                {
                    // handle a multi-led/button control:

                    if (MultiNoteIndeces.ContainsKey(type))
                    {
                        // For example, a base note of 0x10 maps indexes 0-7 to notes 0x10-0x17.
                        for (int i = 0; i < MultiNoteIndeces[type]; i++)
                        {
                            AddToLookupMap(midiValue + i, new ControlMessageAndIndex(type, i), tallyExpected);
                        }
                    }
                    else
                    {
                        AddToLookupMap(midiValue, new ControlMessageAndIndex(type, 0), tallyExpected);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a midi value from the additional dictionary (if it exists), and if it isn't there then from the primary dictionary
        /// </summary>
        private int GetMidiValue(DawControlMessage type, out bool? tallyExpected)
        {
            int midiValue;
            // The additional dictionary overrides the default one for each message type it
            // defines.
            DawMessageCodeInfo midiCodeMap = additionalMidiCodeDictionary?.McuMidiNoteOnCode(type);
            if (midiCodeMap == null)
            {
                midiCodeMap = midiCodeDictionary.McuMidiNoteOnCode(type);
            }
            if (midiCodeMap != null)
            {
                midiValue = midiCodeMap.MessageCode;
                tallyExpected = midiCodeMap.TallyExpected;
            }
            else
            {
                midiValue = int.MaxValue;
                tallyExpected = null;
            }
            return midiValue;
        }

        /// <summary>
        /// Safely adds a value to the (noteControlMap) dictionary, ensuring it doesn't exist already.
        /// </summary>
        private void AddToLookupMap(int key, ControlMessageAndIndex value, bool? tallyExpected)
        {
            if (noteControlMap.ContainsKey(key))
            {
                // Two controls on the same note would make the reverse lookup ambiguous, so
                // construction fails instead.
                throw new InvalidOperationException("Cannot have duplicate entries in handler param lookup.");
            }
            noteControlMap[key] = value;
            tallyExpectations[value.MessageType] = tallyExpected;
        }

        /// <summary>
        /// Transform the lookup map into a reverse lookup map
        /// </summary>
        private void SetupReverseLookupMap()
        {
            // Must run after SetupLookupMap, because it is built from the finished forward map.
            reverseNoteControlMap = DictionaryHelperFunctions.MakeReverseLookup(noteControlMap, true);
        }
    }
}
