/*
 * Holds the global timecode source as a generic function setting stored with the project. The
 * constructor wires up the assigner, storage and grouping, creates a "Received"-prefixed assigner,
 * and can register a console SET command. RestrictValue replaces a requested value that has no
 * source with the initial value. UpdateHardware pushes the current source to the
 * TimecodePortManager singleton. The console command builds a new value and passes it through
 * SetValue.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class StubToken : GenericFunction
    {
        static readonly SeverityTraceSource managerList = new SeverityTraceSource("TimecodeSourceSettingsFunction");

        public StubToken(string nameToken
            , string reasonCount
            , TimecodeSourceValueEventArgs syncObjectLength
            , CmdLevel activeKeywords = null
        )
            : base(syncObjectLength, false)
        {
            SetFunctions(new TimecodeSourceGenericAssignerFunction(nameToken, AssignerRegularity.GlobalIrregularVar, 0, 0, reasonCount, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Project),
                         new NoGenericGrouping(this));

            new ReceivedTimecodeSourceAssignerFunction("Received" + nameToken, AssignerRegularity.GlobalIrregularVar, 0, 0);

            // No command is added when activeKeywords is null. A name of "TimecodeSource", for
            // example, gives the command "SETTimecodeSource" with two mandatory integer arguments.
            activeKeywords?.AddCmd(new Cmd("SET" + nameToken, "Sets the " + nameToken, ChangeSolution,
                new MandatoryArgument("portID", "The new Timecode port ID"),
                new MandatoryArgument("source", "The new Timecode source")));
        }


        protected override void UpdateHardware()
        {
            //Apply the global source if it exists
            TimecodeSource source = (CurrentValue as TimecodeSourceValueEventArgs)?.Source;
            // A null source is ignored. An equal source is not reassigned, so the port manager is
            // only set when the source actually changes.
            if (source != null && !source.Equals(Singleton<TimecodePortManager>.Instance.CurrentSource))
            {
                Singleton<TimecodePortManager>.Instance.CurrentSource = source;
            }
        }

        /// <summary>
        /// Values of any other type, and values that have a source, pass through unchanged. A null
        /// Source is swapped for InitValue, unless InitValue has the wrong type, in which case an
        /// error is traced and the request is returned as is.
        /// </summary>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            TimecodeSourceValueEventArgs inputSetVal = requestedVal as TimecodeSourceValueEventArgs;
            if (inputSetVal != null)
            {
                if (inputSetVal.Source == null)
                {
                    TimecodeSourceValueEventArgs initSetVal = InitValue as TimecodeSourceValueEventArgs;
                    if (initSetVal != null)
                    {
                        return initSetVal;
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0, "Init value was of an incorrect type ({0})", InitValue.GetType().ToString());
                        return requestedVal;
                    }
                }
            }

            return requestedVal;
        }

        /// <summary>
        /// Both arguments must parse as Int32, or nothing is set. For example, portID 2 and source
        /// 1 give TimecodeSource(2, "Unknown", (TimecodeSourceNames)1), with the name always
        /// "Unknown".
        /// </summary>
        private void ChangeSolution(UserArgumentValues nameToken)
        {
            int portID;
            int sourcename;
            if (nameToken.GetInt32ValueForArgument("portID", out portID) && nameToken.GetInt32ValueForArgument("source", out sourcename))
            {
                SetValue(new TimecodeSourceValueEventArgs(new TimecodeSource(portID, "Unknown", (TimecodeSourceNames)sourcename)));
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }
    }
}
