// The pub/sub topics are process-wide, so the tests run one at a time with ids of their own.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NORVOLOR.Mustang.Interlocking.Tests
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Xunit;

    public class InterlockingTests
    {
        [Fact]
        public void AddDetectorConditionRegistersAnIdOnce()
        {
            using var manager = new DetectorManager();
            int changes = 0;
            // The handler is attached before the first add, so the count below includes that add.
            manager.DetectorsChanged += (sender, e) => changes++;

            var detector = manager.AddDetectorCondition("Add.D1");

            Assert.Equal("Add.D1", detector.DetectorId);
            Assert.Equal("Add.D1.Interlock", detector.InterlockCondition.Name);
            Assert.Same(detector, Assert.Single(manager.Detectors));
            Assert.Equal(1, changes);

            // A second add of the same id hands back the same object, and the count staying at 1
            // shows it raised no DetectorsChanged.
            Assert.Same(detector, manager.AddDetectorCondition("Add.D1"));
            Assert.Single(manager.Detectors);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void RemoveDetectorConditionDropsOnlyAKnownId()
        {
            using var manager = new DetectorManager();
            manager.AddDetectorCondition("Remove.D1");
            int changes = 0;
            // The handler is attached after the setup add, so only the two removals below can
            // count, and the unknown id must leave both the list and the count untouched.
            manager.DetectorsChanged += (sender, e) => changes++;

            manager.RemoveDetectorCondition("Remove.Unknown");
            Assert.Single(manager.Detectors);
            Assert.Equal(0, changes);

            manager.RemoveDetectorCondition("Remove.D1");
            Assert.Empty(manager.Detectors);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void SecondManagerFollowsTheIdListUntilDisposed()
        {
            using var first = new DetectorManager();
            // This manager is not declared with using because the test disposes it midway and then
            // checks that it stops following the first manager.
            var second = new DetectorManager();
            int changes = 0;
            second.DetectorsChanged += (sender, e) => changes++;

            first.AddDetectorCondition("Follow.D1");
            first.AddDetectorCondition("Follow.D2");
            first.RemoveDetectorCondition("Follow.D1");
            Assert.Equal(new[] { "Follow.D2" }, second.Detectors.Select(d => d.DetectorId));
            // There are three events: one for each add and one for the removal, all made through
            // the first manager.
            Assert.Equal(3, changes);

            second.Dispose();
            // With the second manager disposed, D3 must neither appear in its list nor raise its
            // event, so both values stay as before.
            first.AddDetectorCondition("Follow.D3");
            Assert.Equal(new[] { "Follow.D2" }, second.Detectors.Select(d => d.DetectorId));
            Assert.Equal(3, changes);
        }

        [Fact]
        public void DetectorStatesAreSharedBetweenConditionsOfOneId()
        {
            using var first = new DetectorManager();
            using var second = new DetectorManager();
            var local = first.AddDetectorCondition("States.D1");
            // The second manager already lists the id added through the first, and Assert.Single
            // hands back that one entry.
            var remote = Assert.Single(second.Detectors);
            var localChanges = Record(local);
            var remoteChanges = Record(remote);

            local.InsertionState = EDetectorInsertionState.Inserted;
            remote.SafeState = EDetectorSafeState.Safe;
            // This repeats a value already set. Each expected list holds InsertionState once, so
            // an unchanged value raises nothing, while every real change is heard on both sides,
            // whichever side made it.
            local.InsertionState = EDetectorInsertionState.Inserted;

            Assert.Equal(EDetectorInsertionState.Inserted, remote.InsertionState);
            Assert.Equal(EDetectorSafeState.Safe, local.SafeState);
            Assert.Equal(new[] { "InsertionState", "SafeState" }, localChanges);
            Assert.Equal(new[] { "InsertionState", "SafeState" }, remoteChanges);
        }

        [Fact]
        public void InterlockStateIsSharedBetweenConditionsOfOneName()
        {
            using var first = new DetectorManager();
            using var second = new DetectorManager();
            var local = first.AddDetectorCondition("Interlock.D1").InterlockCondition;
            var remote = Assert.Single(second.Detectors).InterlockCondition;
            var remoteChanges = Record(remote);

            local.CurrentState = EConditionState.Active;
            // The cast throws InvalidCastException if InterlockCondition is not a PubSubCondition,
            // and the copy is expected to start from the local condition's Active state.
            var copy = new PubSubCondition((PubSubCondition)local);
            Assert.Equal(EConditionState.Active, copy.CurrentState);

            copy.CurrentState = EConditionState.Inactive;
            Assert.Equal(EConditionState.Inactive, local.CurrentState);
            Assert.Equal(EConditionState.Inactive, remote.CurrentState);
            // The remote side sees two events: Active from the local condition, then Inactive from
            // the copy.
            Assert.Equal(new[] { "CurrentState", "CurrentState" }, remoteChanges);
        }

        [Fact]
        public void ParameterlessConditionsOnlyRaisePropertyChanged()
        {
            // Both objects are built without parameters, and the test expects them only to raise
            // PropertyChanged and keep their own values.
            var detector = new DetectorCondition();
            var condition = new PubSubCondition();
            var changes = Record(detector);
            // Both sources feed one list, so the expected order is the order of the three
            // assignments.
            condition.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            detector.InsertionState = EDetectorInsertionState.Extracted;
            detector.SafeState = EDetectorSafeState.Unsafe;
            condition.CurrentState = EConditionState.Active;

            Assert.Equal(new[] { "InsertionState", "SafeState", "CurrentState" }, changes);
            Assert.Equal(EConditionState.Active, condition.CurrentState);
        }

        /// <summary>
        /// The returned list keeps growing as the source raises PropertyChanged, since the handler
        /// stays attached, so callers read it after making their changes.
        /// </summary>
        private static List<string> Record(INotifyPropertyChanged source)
        {
            var changes = new List<string>();
            source.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            return changes;
        }
    }
}
