// Two DetectorManagers stand for two processes that keep their detectors in step.
namespace NORVOLOR.Mustang.Interlocking.Example
{
    using System;
    using System.Linq;

    public static class Program
    {
        public static void Main()
        {
            // Both managers exist before any detector is added, and everything printed below is
            // read from the second manager after changes made only through the first.
            using var first = new DetectorManager();
            using var second = new DetectorManager();

            first.AddDetectorCondition("D1");
            var d2 = first.AddDetectorCondition("D2");
            Console.WriteLine($"second manager lists: {string.Join(", ", second.Detectors.Select(d => d.DetectorId))}");

            // The three states are set on the first manager's D2 object. The second manager's D2
            // is then looked up by id and printed, and First throws if that manager lists no D2.
            d2.InsertionState = EDetectorInsertionState.Inserted;
            d2.SafeState = EDetectorSafeState.Safe;
            d2.InterlockCondition.CurrentState = EConditionState.Active;
            var other = second.Detectors.First(d => d.DetectorId == "D2");
            Console.WriteLine($"second manager's D2: {other.InsertionState}, {other.SafeState}, interlock {other.InterlockCondition.CurrentState}");

            first.RemoveDetectorCondition("D1");
            Console.WriteLine($"second manager lists: {string.Join(", ", second.Detectors.Select(d => d.DetectorId))}");
        }
    }
}
