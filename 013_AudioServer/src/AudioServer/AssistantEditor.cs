using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;


namespace AudioServer
{
    /// <summary>
    /// Provides a base class for assigner control functions whose range is specified as integers or real (float) values.
    /// </summary>
    class AssistantEditor : RestrictedInputIntRealGenericFunction
    {
        private static readonly AssignerRegularity regularity = AssignerRegularity.PerConsole;
        private static readonly Int32 assignerIndex = 0;

        /// <param name="name">The setting name</param>
        /// <param name="legends">Optional auxiliary strings describing the colour of the setting; typically the setting value expressed as a colour name when it has a colour value</param>
        /// <param name="initialValue">The initial setting value</param>
        /// <param name="minimum">The function minimum</param>
        /// <param name="maximum">The function maximum</param>
        /// <param name="displayAs">Select the colour and orientation of display assigner controls associated with this settings function</param>
        /// <param name="commands">Optional cmd set containing commands to set the setting</param>
        /// <param name="storageClass">Implements physical storage for this type of function</param>
        public AssistantEditor(
            String name,
            String[] legends,
            RealValueEventArgs initialValue,
            Double minimum,
            Double maximum,
            DisplayAs displayAs = DisplayAs.DisplayAsEnum,
            CmdLevel commands = null,
            GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.ShowfileStorage)
            : base(initialValue, minimum, maximum, null)
        {
            // All these controls use regularity HorizontalColourBox at assigner index 0; only the
            // display style varies.
            this.SetFunctions(
                new RestrictedInputKnobGenericAssignerFunction(
                    name, regularity, assignerIndex, 0,
                    displayAs, legends, this),
                GenericFunctionResources.MakeGenericStorage(storageClass, this, regularity, GenericStorageProjectItemType.Misc, FileStorageCategory.Misc),
                new NoGenericGrouping(this));
            // The command line SET command is added only when a command set is given; no show
            // command is added.
            if(commands != null)
            {
                commands.AddCmd(new Cmd("SET" + name,
                                           "Sets the " + name,
                                           SetCommand,
                                           new MandatoryArgument("value", "The new value for this setting")));
            }
        }

        //
        // Command line interface set command
        //
        private void SetCommand(UserArgumentValues arguments)
        {
            Double arg;
            if(arguments.GetDoubleValueForArgument("value", out arg))
            {
                // Non whole numbers such as 2.5 are refused, since this function works on integers
                // even though it is stored as real.
                if(arg != Math.Round(arg))
                {
                    Console.WriteLine("value must be an integer");
                    return;
                }
                // SetValue receives the parsed number unchanged; the base class is given the
                // minimum and maximum.
                SetValue(new RealValueEventArgs(arg));
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }
    }
}
