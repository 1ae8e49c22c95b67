namespace RoboPropDll {
    /// <summary>
    /// Unit of the samples of a channel.
    /// </summary>
    public enum enChannelUnit {
        /// <summary>
        /// nV - Nanovolt
        /// </summary>
        nV,
        /// <summary>
        /// pA - Picoampere
        /// </summary>
        pA
    }

    public enum enRecordingType {
        Continuous,
        Triggered
    }

    public enum enRecordingTag {
        None,
        Tagged
    }

    public enum enRecordingMode {
        VoltageClamp,
        CurrentClamp
    }
}
