/*
 * Plain data holders for the raw data file format: a file header, a per-recording header, a data
 * segment and a small event channel descriptor. RawDataWriter reads the file and recording headers
 * and writes their values as text fields. The recording header's string properties and timestamp
 * setters convert text to and from the enum and DateTime members of its PropRecordingInfo, which
 * must be assigned first. File-position properties start at -1, the value the writer uses as its
 * invalid position.
 */
using System;
using RoboPropDll;
namespace Robo2FileIO {
#region supporting structures for data from channels data rows
    public class EvtChannelInfo {
        public EvtChannelInfo() {
            ID = -1;
            Type = enEvtChannelType.CompoundValve;
        }

        // globally unique ID (across all port rows in the well) of the event channel
        public int ID { get; set; }

        // type of data channel
        public enEvtChannelType Type { get; set; }
    }

#endregion



#region data structures used for raw data files

    public class RawDataFileHdr {
        public RawDataFileHdr() {
            Magic = "Roboocyte2 Raw Data";
            FileVersion = 1;
            ProgramVersion = "";
            Guid = Guid.Empty;

            PlateID = "";
            PlateType = "";

            FPosFirstRecordingHdr = -1;
            FPosLastRecordingHdr = -1;
            FirstRecordingTime = -1;

            FileType = "";
            Comment = "";

            IsValid = false;
        }

        /// <summary>
        /// Internal setters keep these fixed for code outside this assembly; WriteFileHdr writes
        /// them as the FileID and FileVersion fields.
        /// </summary>
        public string Magic { get; internal set; }
        public int FileVersion { get; internal set; }
        public string ProgramVersion { get; set; }
        public Guid Guid { get; set; }
        
        public string PlateID { get; set; }
        public string PlateType { get; set; }

        public long FPosFirstRecordingHdr { get; set; }
        public long FPosLastRecordingHdr { get; set; }

        internal long FirstRecordingTime { get; set; }
        public DateTime CreateDate { get; set; }

        public string FileType { get; internal set; }
        public string Comment { get; set; }

        public bool IsValid { get; set; }
    }


    public class RawDataWellHdr {
        public RawDataWellHdr() {
        }
    }


    public class RawDataRecordingHdr {
        public RawDataRecordingHdr() {
            FPosRecordingData = -1;
            FPosRecordingTrailer = -1;

            FPosPreviousRecordingHdr = -1;
            FPosNextRecordingHdr = -1;
 
            // Left null here: the *AS properties and the timestamp setters dereference it, so they
            // throw NullReferenceException until a PropRecordingInfo is assigned.
            propRecordingInfo = null;
        }

        /// <summary>
        /// Get returns the enum member name and set parses it back with Enum.Parse, which is
        /// case-sensitive and throws ArgumentException for an unknown name, so the text the writer
        /// stores round-trips.
        /// </summary>
        public string RecordingTypeAS { 
            get {
                return this.propRecordingInfo.RecType.ToString();
            }
            set {
                propRecordingInfo.RecType = (enRecordingType)Enum.Parse(typeof(enRecordingType), value);
            }
        }

        public string RecordingTagAS { 
            get {
                return this.propRecordingInfo.RecTag.ToString();
            }
            set {
                propRecordingInfo.RecTag = (enRecordingTag)Enum.Parse(typeof(enRecordingTag), value);
            }
        }

        public string RecordingModeAS { 
            get {
                return this.propRecordingInfo.RecMode.ToString();
            }
            set {
                propRecordingInfo.RecMode = (enRecordingMode)Enum.Parse(typeof(enRecordingMode), value);
            }
        }


        public void SetTimestampStartFromString(string s) {
            // RoundtripKind keeps the DateTimeKind encoded in an "o"-format string, so a value
            // ending in Z parses back as Utc.
            this.propRecordingInfo.TimestampStart = DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
        public void SetTimestampStopFromString(string s) {
            this.propRecordingInfo.TimestampStop = DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }


        // current recording
        public PropRecordingInfo propRecordingInfo;


        // file house keeping
        internal long FPosRecordingData { get; set; }
        internal long FPosPreviousRecordingHdr { get; set; }
        internal long FPosRecordingTrailer { get; set; }
        internal long FPosNextRecordingHdr { get; set; }

        /// <summary>
        /// WriteRecordingHdr reads the channel table and channel count from this, so it must be set
        /// before the header is written.
        /// </summary>
        public PropAmplifier propAmplifier { get; set; }
    }


    public class RawDataSegment {
        public RawDataSegment() {
            RecordingID = -1;
            ChID = -1;
            TimeStamp = -1;
            Data = null;
        }

        /// <summary>
        /// With 100 existing samples and 50 new ones, Data becomes 150 long with the new values at
        /// indices 100 to 149. Data must be non-null first, and every call reallocates and copies
        /// the whole array.
        /// </summary>
        public void AppendData(int[] newData) {
            int oldLength = this.Data.Length;
            Array.Resize<int>(ref this.Data, oldLength + newData.Length);
            Array.Copy(newData, 0, this.Data, oldLength, newData.Length);
        }

        public int WellID { get; internal set; }
        public int RecordingID { get; internal set; }

        public int ChID { get; internal set; }
        public long TimeStamp { get; internal set; }
        public long Duration { get; internal set; }
        public long Tick { get; internal set; }

        public int[] Data;
    }

#endregion
}
