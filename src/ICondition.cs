namespace NORVOLOR.Mustang.Interlocking
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Defines a condition that acts as a reference for a detector.
    /// </summary>
    public interface ICondition : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the unique identifier for a condition.
        /// </summary>
        /// <seealso cref="Guid"/>
        Guid ConditionId { get; }

        /// <summary>
        /// Gets or sets the condition state.
        /// </summary>
        /// <seealso cref="EConditionState"/>
        EConditionState CurrentState { get; set; }
        
        /// <summary>
        /// Gets the condition name.
        /// </summary>
        string Name { get; }
    }
}
