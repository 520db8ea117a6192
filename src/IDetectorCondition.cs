namespace NORVOLOR.Mustang.Interlocking
{
    using System.ComponentModel;

    /// <summary>
    /// A detector's insertion and safe states, shared between processes under its id, plus a linked
    /// interlock condition.
    /// </summary>
    public interface IDetectorCondition : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the detector unique identifier.
        /// </summary>
        string DetectorId { get; }

        /// <summary>
        /// Gets the condition associated with the detector.
        /// </summary>
        ICondition InterlockCondition { get; }

        /// <summary>
        /// Gets or sets the detector insertion state.
        /// </summary>
        /// <seealso cref="EDetectorInsertionState"/>
        EDetectorInsertionState InsertionState { get; set; }

        /// <summary>
        /// Gets or sets the detector safe state.
        /// </summary>
        /// <seealso cref="EDetectorSafeState"/>
        EDetectorSafeState SafeState { get; set; }
    }
}
