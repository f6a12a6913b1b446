/*
 * Base for diagnostic commands that list assignable controls. Shared switch arguments select by
 * name substring, regularity, regular value and index, plus a CSV file path. DetachContext turns
 * whichever switches were given into filters on a query. EditProcess runs one or more queries and
 * writes the combined results either to a CSV file or to the console. Derived classes supply the
 * command through the protected Cmd setter.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.Csv;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Assigner
{
    internal abstract class ViewEditorBuilderType
    {
        protected static readonly Argument previousNode = new SwitchValueArgument('n', "name", "Control name enclosed in quotes.", new object[0]);
        protected static readonly Argument optionsPosition = new SwitchValueArgument('a', "regularity", "Control AssignerRegularity.", new object[0]);
        protected static readonly Argument propStore = new SwitchValueArgument('r', "regular", "Control regular.", new object[0]);
        protected static readonly Argument timerEnabled = new SwitchValueArgument('i', "index", "Control index.", new object[0]);

        private PRIRORA.CmdInterp.Cmd cmd;
        private const string NameOption = "name";
        private const string RegularityOption = "regularity";
        private const string RegularOption = "regular";
        private const string IndexOption = "index";

        protected ViewEditorBuilderType() { }

        /// <summary>
        /// Builds a new array on each read, so a caller can change it without affecting others.
        /// </summary>
        protected static Argument[] UncheckDisk
        {
            get
            {
                return new Argument[]
                {
                    ViewEditorBuilderType.previousNode,
                    ViewEditorBuilderType.optionsPosition,
                    ViewEditorBuilderType.propStore,
                    ViewEditorBuilderType.timerEnabled,
                    CsvExtensions.FilePathArgument
				};
            }
        }

        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get { return cmd; }
            protected set { cmd = value; }
        }

        /// <summary>
        /// Each switch that is present adds one Where filter on the controls' Id. The name test
        /// uses string.Contains, which is case sensitive, so a value of abc does not match a
        /// control named ABC. Lookups use the long option names, which must match the names given
        /// to the switch arguments above.
        /// </summary>
        protected virtual PRIRORA.Diagnostics.Query<AssignableControl> DetachContext(UserArgumentValues arguments, PRIRORA.Diagnostics.Query<AssignableControl> query)
        {
            string text;
            if (arguments.GetValueForArgument(ViewEditorBuilderType.NameOption, out text))
            {
                query.AddFilter((IEnumerable<AssignableControl> opis) => 
                    opis.Where(opi => opi.Id.Name.Contains(text)));
            }
            AssignerRegularity value;
            if (arguments.GetEnumValueForArgument<AssignerRegularity>(ViewEditorBuilderType.RegularityOption, out value))
            {
                query.AddFilter((IEnumerable<AssignableControl> opis) => 
                    opis.Where(opi => opi.Id.Regularity == value));
            }
            int value2;
            if (arguments.GetInt32ValueForArgument(ViewEditorBuilderType.RegularOption, out value2))
            {
                query.AddFilter((IEnumerable<AssignableControl> opis) => 
                    opis.Where(opi => opi.Id.Regular == value2));
            }
            int value3;
            if (arguments.GetInt32ValueForArgument(ViewEditorBuilderType.IndexOption, out value3))
            {
                query.AddFilter((IEnumerable<AssignableControl> opis) => 
                    opis.Where(opi => opi.Id.Index == value3));
            }
            return query;
        }

        /// <summary>
        /// The combined sequence is deferred, so each enumeration runs the queries again. When no
        /// CSV export is made, the sequence is turned into an array and printed in blocks of 100
        /// controls through UncheckGroup.
        /// </summary>
        public void EditProcess(UserArgumentValues arguments, params PRIRORA.Diagnostics.Query<AssignableControl>[] queries)
        {
            IEnumerable<AssignableControl> source = queries.SelectMany(opisq => opisq.Run());
            if (!CsvExtensions.TryExportToCsvFile<AssignableControl>(source, arguments))
            {
                ResultOutput.PrintInBlocks(source.ToArray(), new Action<AssignableControl>(ViewEditorBuilderType.UncheckGroup), 100);
            }
        }

        /// <summary>
        /// Writes the control's own string form, then the result of NavigateStubAndClearCommand,
        /// each on its own line.
        /// </summary>
        protected static void UncheckGroup(AssignableControl control)
        {
            Console.WriteLine("{0}", control);
            Console.WriteLine("{0}", control.NavigateStubAndClearCommand());
        }
    }
}
