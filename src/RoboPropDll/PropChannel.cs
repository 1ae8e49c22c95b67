namespace RoboPropDll {
    /// <summary>
    /// Properties of one amplifier channel, stored per channel in the recording header.
    /// </summary>
    public class PropChannel {
        public int ID { get; set; }

        // samples per second
        public int SampleRate { get; set; }
        public int Range { get; set; }
        public int Resolution { get; set; }
        public int Gain { get; set; }
        public enChannelUnit ChUnit { get; set; }

        /// <summary>
        /// Sampling interval in microseconds, worked out from SampleRate: 50000 Hz gives 20.
        /// </summary>
        public long Tick {
            get { return 1000000 / SampleRate; }
        }
    }
}
