namespace NORVOLOR.Mustang.Interlocking
{
    /// <summary>
    /// Unknown is first and so the default state of a new PubSubCondition until one is set or
    /// received.
    /// </summary>
    public enum EConditionState
    {
        /// <summary>
        /// The condition associated with the detector is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The condition associated with the detector is inactive.
        /// </summary>
        Inactive,

        /// <summary>
        /// The condition associated with the detector is active.
        /// </summary>
        Active,
    }
}
