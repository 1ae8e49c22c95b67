using System;

namespace RoboPropDll {
    /// <summary>
    /// Description of one recording: where and when it was made and how. RawDataWriter stores
    /// every member in the recording header and RawDataReader fills them back in.
    /// </summary>
    public class PropRecordingInfo {
        public int WellID { get; set; }
        public int RecordingID { get; set; }
        public int WellRecordingID { get; set; }

        public DateTime TimestampStart { get; set; }
        public DateTime TimestampStop { get; set; }

        public int Group { get; set; }
        public int Series { get; set; }

        public enRecordingType RecType { get; set; }
        public enRecordingTag RecTag { get; set; }
        public enRecordingMode RecMode { get; set; }

        public int HWSampleRate { get; set; }
    }
}
