using System.Collections.Generic;

namespace RoboPropDll {
    /// <summary>
    /// The channels of the amplifier used for a recording, by channel ID.
    /// </summary>
    public class PropAmplifier {
        /// <summary>
        /// IDs of every channel registered through AddChannelInfo, on any amplifier.
        /// </summary>
        private static SortedSet<int> recordingChannels = new SortedSet<int>();

        public PropAmplifier() {
            ChannelInfo = new Dictionary<int, PropChannel>();
        }

        public Dictionary<int, PropChannel> ChannelInfo { get; private set; }

        // The writer stores this as TotalChannels, followed by one entry per ChannelInfo item.
        public int NumAmpChannels {
            get { return ChannelInfo.Count; }
        }

        public void AddChannelInfo(int id, PropChannel channel) {
            ChannelInfo.Add(id, channel);
            recordingChannels.Add(id);
        }

        /// <summary>
        /// The registered channel IDs in ascending order, comma separated, e.g. "0,1,2".
        /// </summary>
        public static string GetRecordingChannelsString() {
            return string.Join(",", recordingChannels);
        }
    }
}
