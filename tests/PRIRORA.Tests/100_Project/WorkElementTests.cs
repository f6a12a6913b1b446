using System;
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    public class WorkElementTests
    {
        private class Step : WorkElement
        {
            private readonly Action work;
            public bool Ran;
            public bool Cancellable = true;

            public Step(WorkElement parent, string description, Action work = null) : base(parent, description)
            {
                this.work = work;
            }

            protected override void DoTheWork()
            {
                Ran = true;
                work?.Invoke();
            }

            protected override bool CanBeCancelled() => Cancellable;
        }

        [Fact]
        public void ChildRunsAreNumberedReportedThroughTheParentAndAveraged()
        {
            var root = new DummyWorkElement(7, "save all");
            var first = new Step(root, "save FP");
            var second = new Step(root, "save AS");
            var events = new List<StatusChangeEventType>();
            root.WorkElementStatusChange += (s, e) => events.Add(e.EventType);

            first.Run();

            Assert.Equal("1.1", second.Info.OrderString);
            Assert.Equal(7, second.Info.JobId);
            Assert.Equal(new[] { StatusChangeEventType.Started, StatusChangeEventType.Finished }, events.ToArray());
            Assert.Equal(50, root.CompletionPercent);
        }

        [Fact]
        public void CancelledTreeRaisesCancelledOnceAndRunsNothing()
        {
            var root = new DummyWorkElement(1, "load");
            var a = new Step(root, "a");
            var b = new Step(root, "b");
            var events = new List<StatusChangeEventType>();
            root.WorkElementStatusChange += (s, e) => events.Add(e.EventType);

            Assert.Equal(CancelRequestState.Pending, root.RequestCancel());
            a.Run();
            b.Run();

            Assert.False(a.Ran || b.Ran);
            Assert.Equal(new[] { StatusChangeEventType.Cancelled }, events.ToArray());
        }

        [Fact]
        public void OneChildThatCannotBeCancelledRejectsTheRequest()
        {
            var root = new DummyWorkElement(1, "shutdown");
            var a = new Step(root, "a") { Cancellable = false };

            Assert.Equal(CancelRequestState.Rejected, root.RequestCancel());
            a.Run();
            Assert.True(a.Ran);
        }

        [Fact]
        public void FailingWorkRaisesAnErrorAndThrowsWithTheElementInfo()
        {
            var root = new DummyWorkElement(3, "copy");
            var step = new Step(root, "copy FP", () => throw new InvalidOperationException("disk gone"));
            WorkElementErrorEventArgs error = null;
            root.WorkElementStatusChange += (s, e) => error = error ?? e as WorkElementErrorEventArgs;

            var ex = Assert.ThrowsAny<InvalidOperationException>(() => step.Run());

            Assert.Equal(WorkElement.DefaultErrorString, ex.Message);
            Assert.Equal("disk gone", ex.InnerException.Message);
            Assert.Contains("disk gone", error.ExceptionTrace);
        }

        [Fact]
        public void AListenerOnFinishedReadsAnElapsedTimeThatIsNotNegative()
        {
            var root = new DummyWorkElement(4, "save");
            var step = new Step(root, "save FP");
            int? ticksOnFinished = null;
            step.WorkElementStatusChange += (s, e) =>
            {
                if (e.EventType == StatusChangeEventType.Finished)
                    ticksOnFinished = step.ExecutionTicks;
            };

            step.Run();

            Assert.NotNull(ticksOnFinished);
            Assert.InRange(ticksOnFinished.Value, 0, 60000);
        }
    }
}
