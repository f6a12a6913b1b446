using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class InitSectionTests
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("InitSectionTests");
        private readonly InitTimer timer = new InitTimer();
        private readonly List<string> ran = new List<string>();

        private InitElement Step(string name, Action extra = null)
        {
            return new InitElement(Trace, timer, name, p =>
            {
                lock (ran) ran.Add(name);
                extra?.Invoke();
            });
        }

        [Fact]
        public void StepsRunInTheOrderTheyWerePlacedAndTheFinalOneLast()
        {
            var section = new InitSection("Start");
            section.AddLast(Step("a"));
            section.AddLast(Step("c"));
            section.AddBefore("c", Step("b"));
            section.AddFinal(Step("done"));
            section.AddFirst(Step("first"));

            section.PerformInit(new InitParameters());

            Assert.Equal(new[] { "first", "a", "b", "c", "done" }, ran);
        }

        [Fact]
        public void FailingStepStopsTheSectionButTheFinalStepStillRuns()
        {
            var section = new InitSection("Start");
            section.AddLast(Step("a", () => throw new InvalidOperationException("broken")));
            section.AddLast(Step("b"));
            section.AddFinal(Step("done"));

            Assert.ThrowsAny<Exception>(() => section.PerformInit(new InitParameters()));

            Assert.Equal(new[] { "a", "done" }, ran);
        }

        [Fact]
        public void SectionOnItsOwnThreadWaitsForTheSignal()
        {
            InitEventSignalWait.CreateSignalAndWaitPair(Trace, "ready", out var signal, out var wait);
            var background = new InitSection("Background", onSeparateThread: true);
            var finished = new ManualResetEventSlim();
            background.AddLast(wait);
            background.AddLast(Step("after wait", finished.Set));
            var main = new InitSection("Main");
            main.AddLast(background);
            main.AddLast(Step("before signal"));
            main.AddLast(signal);

            main.PerformInit(new InitParameters());

            // The section runs as a thread-pool task, which may start late while the pool is busy.
            Assert.True(finished.Wait(60000));
            Assert.Equal(new[] { "before signal", "after wait" }, ran);
        }

        [Fact]
        public void NestedSectionIsFoundByName()
        {
            var top = new InitSection("Top");
            var middle = new InitSection("Middle");
            var inner = new InitSection("Inner");
            middle.AddLast(inner);
            top.AddLast(Step("x"));
            top.AddLast(middle);

            Assert.Same(inner, top.GetInitSection("Inner"));
            Assert.Null(top.GetInitSection("x"));
        }
    }
}
