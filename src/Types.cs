namespace NORVOLOR.Mustang.Interlocking
{
    /// <summary>
    /// The detector insertion enum
    /// </summary>
    public enum EDetectorInsertionState
    {
        /// <summary>
        /// First member, so it is the default state of a new DetectorCondition.
        /// </summary>
        Unknown,
        Invalid,
        Inserted,
        Extracted,
    }

    /// <summary>
    /// The detector safe enum
    /// </summary>
    public enum EDetectorSafeState
    {
        /// <summary>
        /// First member, so it is the default safe state of a new DetectorCondition.
        /// </summary>
        Unknown,
        Unsafe,
        Safe,
    }
}
