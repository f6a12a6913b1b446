using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.Csv;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.CmdInterp
{
    /// <summary>
    /// Runs typed command lines through the interpreter loop, as a console user would, and reads what
    /// it prints. The interpreter and the console are process-wide, so these tests run one at a time.
    /// </summary>
    [Collection("Console")]
    public class InterpTests
    {
        internal static readonly object ConsoleLock = new object();

        internal static string RunLines(Action<Interp> run, params string[] lines)
        {
            lock (ConsoleLock)
            {
                var oldIn = Console.In;
                var oldOut = Console.Out;
                var output = new StringWriter();
                try
                {
                    Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                    Console.SetOut(output);
                    ToRootLevel(Singleton<Interp>.Instance);
                    run(Singleton<Interp>.Instance);
                }
                finally
                {
                    Console.SetIn(oldIn);
                    Console.SetOut(oldOut);
                }
                return output.ToString();
            }
        }

        /// <summary>
        /// A line that names a level and then an unknown command leaves the interpreter inside that
        /// level, as a console user would be left; each run here starts at the root, as a new session does.
        /// </summary>
        static void ToRootLevel(Interp interp)
        {
            var root = interp.CurrentLevel;
            while (root.LastLevel != null)
                root = root.LastLevel;
            typeof(Interp).GetProperty(nameof(Interp.CurrentLevel)).GetSetMethod(true).Invoke(interp, new object[] { root });
        }

        static string Type(params string[] lines)
        {
            return RunLines(interp => interp.CmdInterpLoop(), lines);
        }

        static readonly List<string> Calls = new List<string>();

        static InterpTests()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("TST", "Commands for the tests")
                .AddCmd(new Cmd("ADDup", "<a> <b> [c] Adds the numbers", args =>
                    {
                        args.GetInt32ValueForArgument("a", out int a);
                        args.GetInt32ValueForArgument("b", out int b);
                        int c;
                        if (!args.GetInt32ValueForArgument("c", out c)) c = 0;
                        Calls.Add("ADDup");
                        Console.WriteLine("sum={0}", a + b + c);
                    },
                    new MandatoryArgument("a", "first number"),
                    new MandatoryArgument("b", "second number"),
                    new OptionalArgument("c", "third number")))
                .AddCmd(new Cmd("COPY", "<from> Copies a file", args =>
                    {
                        args.GetValueForArgument("from", out string from);
                        string to;
                        bool hasTo = args.GetValueForArgument("to", out to);
                        Console.WriteLine("from={0} to={1} verbose={2}", from, hasTo ? to : "-",
                            args.ArgumentIsPresent("verbose"));
                    },
                    new MandatoryArgument("from", "source file"),
                    new SwitchValueArgument('t', "to", "destination file"),
                    new SwitchArgument('v', "verbose", "say more")))
                .AddCmd(new Cmd("TWICE", "<n> Prints twice the number", () =>
                    {
                        Console.WriteLine("twice={0}", 2 * Singleton<Interp>.Instance.GetInt());
                    }));
        }

        [Fact]
        public void ATypedCommandRunsThroughTheInterpreterToItsOutput()
        {
            var output = Type("TST.ADDup 2 3 4");

            Assert.Contains("sum=9", output);
        }

        [Fact]
        public void CommandsAreFoundIgnoringCaseOrByTheirCapitalLetters()
        {
            var output = Type("tst.addup 1 1", "TST.ADD 20 22");

            Assert.Contains("sum=2", output);
            Assert.Contains("sum=42", output);
        }

        [Fact]
        public void AnUnknownCommandIsReportedAndNothingRuns()
        {
            int before = Calls.Count;

            var output = Type("NOSUCH 1 2");

            Assert.Contains("Could not find command \"NOSUCH 1 2\"", output);
            Assert.Equal(before, Calls.Count);
        }

        [Fact]
        public void AMissingOrMistypedArgumentStopsTheCommandWithAMessage()
        {
            int before = Calls.Count;

            var output = Type("TST.ADDup 2", "TST.ADDup x 3", "TST.TWICE", "TST.TWICE 4 5");

            Assert.Contains("no value provided for mandatory argument 'b'", output);
            Assert.Contains("Value recovered for 'a' is not a valid 32bit integer", output);
            Assert.Contains("Integer argument expected.", output);
            Assert.Contains("twice=8", output);
            Assert.Contains("Unexpected argument.", output);
            Assert.Equal(before, Calls.Count);
        }

        [Fact]
        public void SwitchesAndQuotedValuesReachTheCommand()
        {
            var output = Type("TST.COPY \"my file.txt\" -v -t out.txt", "TST.COPY a.txt");

            Assert.Contains("from=my file.txt to=out.txt verbose=True", output);
            Assert.Contains("from=a.txt to=- verbose=False", output);
        }

        [Fact]
        public void HelpListsTheCommandsOfALevelAndTheArgumentsOfACommand()
        {
            var output = Type("TST.Help", "TST.Help COPY");

            Assert.Contains("ADDup", output);
            Assert.Contains("Prints twice the number", output);
            Assert.Contains("<from>", output);
            Assert.Contains("[-t to]", output);
            Assert.Contains("say more", output);
        }

        [Fact]
        public void ABatchFileRunsEachLineButComments()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, new[] { "# TST.ADDup 100 100", "TST.ADDup 5 6" });

                var output = RunLines(interp => interp.RunFile(path));

                Assert.Contains("sum=11", output);
                Assert.DoesNotContain("sum=200", output);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    [Collection("Console")]
    public class ResultOutputTests
    {
        enum Colour { Red, Green, Blue }

        [Fact]
        public void EnumSwitchesPickTheEntriesTheUserNamed()
        {
            var switches = new EnumSwitchArgumentsHelper<Colour>(new Dictionary<char, Colour>
            {
                { 'r', Colour.Red }, { 'g', Colour.Green }, { 'b', Colour.Blue }
            });
            Colour[] picked = null;
            Singleton<Interp>.Instance.FindOrAddLevel("TSTENUM").AddCmd(new Cmd("PICK", "Picks colours",
                args => picked = switches.GetPresentEnumEntries(args),
                switches.BuildArguments(c => "the colour " + c).Cast<Argument>().ToArray()));

            InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TSTENUM.PICK -r -b");

            Assert.Equal(new[] { Colour.Red, Colour.Blue }, picked.OrderBy(c => c).ToArray());
        }

        [Fact]
        public void ResultsArePrintedInBlocksUntilTheUserQuits()
        {
            var output = InterpTests.RunLines(interp =>
                new[] { "first", "second", "third" }.PrintInBlocks(s => Console.WriteLine("item " + s), 2), "", "q");

            Assert.Contains("Got 3 results.", output);
            Assert.Contains("item first", output);
            Assert.Contains("item second", output);
            Assert.Contains("1 results remain", output);
            Assert.DoesNotContain("item third", output);
        }

        [Fact]
        public void PagingStopsWhenTheInputEnds()
        {
            bool finished = false;
            var output = InterpTests.RunLines(interp =>
            {
                var paging = new System.Threading.Thread(() =>
                {
                    new[] { "first", "second", "third" }.PrintInBlocks(s => Console.WriteLine("item " + s), 2);
                    finished = true;
                }) { IsBackground = true };
                paging.Start();
                paging.Join(5000);
            }, "");

            Assert.True(finished);
            Assert.Contains("item second", output);
            Assert.DoesNotContain("item third", output);
        }
    }

    public class OutputFormattingTests
    {
        class Row
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        class Tally
        {
            public int Count { get; set; }
        }

        [Fact]
        public void ATabulatorLinesUpHeadersAndValues()
        {
            var tabulator = new Tabulator<Row>(
                new ColumnDefinition<Row>("Name", r => r.Name),
                new ColumnDefinition<Row>("n", r => r.Count));

            var lines = tabulator.Tabulate(new[] { new Row { Name = "alpha", Count = 7 }, new Row { Name = "b", Count = 123 } })
                .Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal("NAME  |N   |", lines[0]);
            Assert.Equal(new string('-', 12), lines[1]);
            Assert.Equal("alpha |7   |", lines[2]);
            Assert.Equal("b     |123 |", lines[3]);
        }

        [Fact]
        public void CsvExportWritesAHeaderAndOneLinePerObject()
        {
            var csv = new CsvExport().AddRows(new[] { new Row { Name = "a", Count = 1 }, new Row { Name = "b", Count = 2 } }).Export();

            Assert.Equal("sep=,\nName,Count\na,1\nb,2\n", csv.Replace("\r\n", "\n"));
            Assert.Equal("\"say \"\"hi\"\", then go\"", "say \"hi\", then go".MakeValueCsvFriendly());
            Assert.Equal("out.csv", " out ".PrepareCsvFilePath());
        }

        [Fact]
        public void CsvExportKeepsEachValueUnderItsHeader()
        {
            var csv = new CsvExport().AddRows(new object[] { new Row { Name = "a, b", Count = 1 }, new Tally { Count = 2 } }).Export();

            Assert.Equal("sep=,\nName,Count\n\"a, b\",1\n,2\n", csv.Replace("\r\n", "\n"));
        }
    }
}
