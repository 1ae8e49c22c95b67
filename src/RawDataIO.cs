/*
 * Writes recordings into a raw data file of fixed-width text fields followed by binary samples.
 * Each field fills a set width, so a saved stream position can later be overwritten in place
 * without shifting anything after it. RawDataWriter uses this to build linked lists on disk: the
 * file header points to the first and last recording headers, recording headers link both ways,
 * and each segment links to its neighbours overall and within its channel. A new file needs
 * WriteFileHdr first, then each recording needs WriteRecordingHdr before its WriteData calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RoboPropDll;

namespace Robo2FileIO {

    public class ExcFileIO : Exception {
        public ExcFileIO( string msg ) : base(msg) {}
    }


    public abstract class RawDataIO {
        
        public static int commentSize = 1000;
        
        /// <summary>
        /// Offset of FPosNextRecordingHdr from a recording header's start: a 10-byte tag, three
        /// 50-byte fields, two 100-byte timestamps and nine more 50-byte fields give 10 + 150 + 200
        /// + 450 = 810.
        /// </summary>
        public static long hdrFPosNextRecordingHdrOffset = 810;

        /// <summary>
        /// Matches what WriteFileHdr produces: the 10-byte tag plus the 50-byte FileID and
        /// FileVersion fields put the first-recording pointer at 110 and the last-recording pointer
        /// at 160.
        /// </summary>
        public static long FixedPosInFileHdrForPosFirstRecordingHdr = 110;
        public static long FixedPosInFileHdrForPosLastRecordingHdr = 160;

        public static long INVALID_FILE_POS = -1;
        public static string RawDataFileExtension = "r2d";

        public static int TAG_FIELD_SIZE = 10;
        public static string RECORDING_TAG = "RECHDR__";
        public static string SEGMENT_TAG = "SEGHDR__";

        protected const string FileMagic = "MCSR2___";

        protected const char delimiter = '=';
        protected const string eol = "\r\n";
        protected const int fieldSize = 50;
        protected const int fieldSizeTS = 100;
        protected const int fieldCommentSize = 1100;

        protected const string magic = "Roboocyte2";

        protected RawDataIO() {
        }
    }


    /// <summary>
    /// The hdrFPos* members hold positions of fields still to be patched and the fPos* members hold
    /// positions of headers they will point to; the per-channel dictionaries are keyed by channel
    /// ID.
    /// </summary>
    public class RawDataWriter : RawDataIO {
        private BinaryWriter file;
        public bool FileIsOpen;

        /// <summary>
        /// Set by WriteFileHdr; WriteRecordingHdr seeks to them, so they must hold real positions
        /// before the first recording is written.
        /// </summary>
        public long PosInFileHdrForPosFirstRecordingHdr = INVALID_FILE_POS;
        public long PosInFileHdrForPosLastRecordingHdr = INVALID_FILE_POS;

        private long hdrFPosNextSegmentHdr = INVALID_FILE_POS;
        private long hdrFPosTimestampStop = INVALID_FILE_POS;
        private long hdrFPosRecordingData = INVALID_FILE_POS;
        private long hdrFPosRecordingTrailer = INVALID_FILE_POS;

        public long fPosPreviousRecordingHdr = INVALID_FILE_POS;
        public long fPosNextRecordingHdr = INVALID_FILE_POS;
        public long hdrFPosNextRecordingHdr = INVALID_FILE_POS;

        private long fPosCurrentRecordingHdr = INVALID_FILE_POS;

        private long fPosSegmentHdr = INVALID_FILE_POS;
                
        private Dictionary<int,long> hdrFPosNextChSegmentHdr = new Dictionary<int, long>();

        private long fPosPreviousSegmentHdr = INVALID_FILE_POS;
        private Dictionary<int,long> fPosPreviousChSegmentHdr = new Dictionary<int, long>();



        /// <summary>
        /// FileMode.Open requires the file and starts at position 0, while FileMode.Create makes or
        /// truncates it. Header and segment positions are taken from the current position, so an
        /// existing file needs SeekToEnd before appending.
        /// </summary>
        public RawDataWriter( string fileName, bool exists ) {
            if(exists) {
                this.file = new BinaryWriter(File.Open(fileName, FileMode.Open));
            } else {
                this.file = new BinaryWriter(File.Open(fileName, FileMode.Create));
            }
            
            this.FileIsOpen = true;
        }



        public void ReOpen(string fileName) {
            this.file = new BinaryWriter(File.Open(fileName, FileMode.Open));
            this.FileIsOpen = true;
        }



        public void Close() {
            this.file.Close();
            this.FileIsOpen = false;
        }
        public void Flush() {
            this.file.Flush();
        }


        /// <summary>
        /// The two recording pointers are written as -1 placeholders after saving their positions,
        /// so later recordings can patch them in place.
        /// </summary>
        public void WriteFileHdr( RawDataFileHdr hdr ) {
            WriteTagField(FileMagic);
            WriteField(fieldSize, "FileID", hdr.Magic);
            WriteField(fieldSize, "FileVersion", hdr.FileVersion.ToString());
            
            this.PosInFileHdrForPosFirstRecordingHdr = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosFirstRecordingHdr", INVALID_FILE_POS.ToString());

            this.PosInFileHdrForPosLastRecordingHdr = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosLastRecordingHdr", INVALID_FILE_POS.ToString());

            WriteField(fieldSize, "CreateDate", hdr.CreateDate.ToString("o"));
            WriteField(fieldSize, "CreateDateTicks", hdr.CreateDate.Ticks.ToString());
            
            WriteField(fieldSize, "ProgramVersion", hdr.ProgramVersion);
            WriteField(fieldSize, "Guid", hdr.Guid.ToString());

            WriteField(fieldCommentSize, "Comment", hdr.Comment);
        }


        public void WriteRecordingHdr( RawDataRecordingHdr hdr ) {
            // Each recording starts fresh segment chains, so its first segment gets -1 back
            // pointers and patches nothing in the previous recording.
            this.fPosPreviousSegmentHdr = INVALID_FILE_POS;
            this.fPosPreviousChSegmentHdr.Clear();
            this.hdrFPosNextSegmentHdr = INVALID_FILE_POS;
            this.hdrFPosNextChSegmentHdr.Clear();

            // The current position, expected to be the end of the file, becomes this header's
            // position and is patched into the file header's last-recording pointer.
            this.fPosNextRecordingHdr = this.file.BaseStream.Position;

            // update FPosLastRecordingHdr
            this.file.BaseStream.Seek(this.PosInFileHdrForPosLastRecordingHdr, SeekOrigin.Begin);
            WriteField(fieldSize, "FPosLastRecordingHdr", this.fPosNextRecordingHdr.ToString());

            this.file.BaseStream.Seek(this.fPosNextRecordingHdr, SeekOrigin.Begin);

            
            // update previous recording header's FPosNextRecordingHdr if we have a previous recording
            if (this.hdrFPosNextRecordingHdr != INVALID_FILE_POS) {
                this.file.BaseStream.Seek(this.hdrFPosNextRecordingHdr, SeekOrigin.Begin);

                WriteField(fieldSize, "FPosNextRecordingHdr", this.fPosNextRecordingHdr.ToString());
                this.fPosCurrentRecordingHdr = this.fPosNextRecordingHdr;

                this.file.BaseStream.Seek(0, SeekOrigin.End);
            }
            
            // update file header's FPosFirstRecordingHdr if this is the first recording
            else {
                this.file.BaseStream.Seek(PosInFileHdrForPosFirstRecordingHdr, SeekOrigin.Begin);
                WriteField(fieldSize, "FPosFirstRecordingHdr", this.fPosNextRecordingHdr.ToString());
                
                this.fPosCurrentRecordingHdr = this.fPosNextRecordingHdr;
                this.file.BaseStream.Seek(0, SeekOrigin.End);
            }
            

            WriteTagField(RECORDING_TAG);
            WriteField(fieldSize, "WellID", hdr.propRecordingInfo.WellID.ToString());
            WriteField(fieldSize, "RecordingID", hdr.propRecordingInfo.RecordingID.ToString());
            WriteField(fieldSize, "WellRecordingID", hdr.propRecordingInfo.WellRecordingID.ToString());
            WriteField(fieldSizeTS, "TimeStampStart", hdr.propRecordingInfo.TimestampStart.ToString("o"));
            // Saved so UpdateRecordingHeaderAfterStop can overwrite the stop time once it is
            // known.
            this.hdrFPosTimestampStop = this.file.BaseStream.Position;
            WriteField(fieldSizeTS, "TimeStampStop", hdr.propRecordingInfo.TimestampStop.ToString("o"));
            WriteField(fieldSize, "Group", hdr.propRecordingInfo.Group.ToString());
            WriteField(fieldSize, "Series", hdr.propRecordingInfo.Series.ToString());
            WriteField(fieldSize, "RecordingType", hdr.RecordingTypeAS);
            WriteField(fieldSize, "RecordingTag", hdr.RecordingTagAS);
            WriteField(fieldSize, "RecordingMode", hdr.RecordingModeAS);
            WriteField(fieldSize, "HWSampleRate", hdr.propRecordingInfo.HWSampleRate.ToString());

            this.hdrFPosRecordingData = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosRecordingData", INVALID_FILE_POS.ToString());
            this.hdrFPosRecordingTrailer = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosRecordingTrailer", INVALID_FILE_POS.ToString());


            // Written before the update, so this header gets the previous header's position (-1
            // for the first) and the next header will get this one.
            WriteField(fieldSize, "FPosPreviousRecordingHdr", this.fPosPreviousRecordingHdr.ToString());
            this.fPosPreviousRecordingHdr = this.fPosNextRecordingHdr;            

            // Left at -1 until the next WriteRecordingHdr patches it; with fixed widths this lies
            // hdrFPosNextRecordingHdrOffset bytes after the header start.
            this.hdrFPosNextRecordingHdr = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosNextRecordingHdr", INVALID_FILE_POS.ToString());

            WriteField(fieldSize, "RecordingChannels", PropAmplifier.GetRecordingChannelsString());
            WriteField(fieldSize, "TotalChannels", hdr.propAmplifier.NumAmpChannels.ToString());
          
            // Each channel adds six 50-byte fields, so header length depends on the channel count;
            // only the fields before this list sit at fixed offsets.
            int[] chs = new int[hdr.propAmplifier.ChannelInfo.Count];
            hdr.propAmplifier.ChannelInfo.Keys.CopyTo(chs, 0);
            for(int i1 = 0; i1 < chs.Length; i1++) {
                int ch = chs[i1];
                PropChannel pch = hdr.propAmplifier.ChannelInfo[ch];
                
                WriteField(fieldSize, "ChID", ch.ToString());
                WriteField(fieldSize, "SampleRate", pch.SampleRate.ToString());
                WriteField(fieldSize, "Range", pch.Range.ToString());
                WriteField(fieldSize, "Resolution", pch.Resolution.ToString());
                WriteField(fieldSize, "Gain", pch.Gain.ToString());
                WriteField(fieldSize, "Unit", pch.ChUnit.ToString());
            }
            
        }

        public void UpdateRecordingHeaderAfterStop( DateTime tsStop ) {
            // Does nothing unless a header was written since the last call. The stream position is
            // restored and the saved position cleared even if the write throws.
            if(this.hdrFPosTimestampStop != INVALID_FILE_POS) {
                long offset = this.file.BaseStream.Position;
                try {
                    this.file.BaseStream.Seek(this.hdrFPosTimestampStop, SeekOrigin.Begin);
                    WriteField(fieldSizeTS, "TimeStampStop", tsStop.ToString("o"));
                }
                finally {
                    this.file.BaseStream.Position = offset;
                    this.hdrFPosTimestampStop = INVALID_FILE_POS;
                }
            }
        }


        public void SeekToEnd() {
            this.file.BaseStream.Seek(0, SeekOrigin.End);
        }



        /// <summary>
        /// A segment header is a 10-byte tag plus seven 50-byte fields, 360 bytes, followed by each
        /// sample as a 4-byte little-endian int, so 1000 samples add 4360 bytes.
        /// </summary>
        public void WriteData( int chID, long timeStamp, int[] data ) {
            this.fPosSegmentHdr = file.BaseStream.Position;

            // update FPosRecordingData if writing first segment for recording
            if (this.hdrFPosRecordingData != INVALID_FILE_POS) {
                this.file.BaseStream.Seek(this.hdrFPosRecordingData, SeekOrigin.Begin);
                WriteField(fieldSize, "FPosRecordingData", this.fPosSegmentHdr.ToString());

                this.file.BaseStream.Seek(0, SeekOrigin.End);
                // Cleared so only the recording's first segment is stored as its data start.
                this.hdrFPosRecordingData = INVALID_FILE_POS;
            }


            // check if we've already written a segment for this ch in this recording and initialize if not 
            if (!this.hdrFPosNextChSegmentHdr.ContainsKey(chID))
                this.hdrFPosNextChSegmentHdr.Add(chID, INVALID_FILE_POS);

            // update previous segment's FPosNextSegmentHdr if there is a previous segment in this recording
            if (this.hdrFPosNextSegmentHdr != INVALID_FILE_POS) {
                this.file.BaseStream.Seek(this.hdrFPosNextSegmentHdr, SeekOrigin.Begin);

                WriteField(fieldSize, "FPosNextSegmentHdr", this.fPosSegmentHdr.ToString());
                
                this.file.BaseStream.Seek(0, SeekOrigin.End);
            }


            // update previous segment's FPosNextChSegmentHdr if there is a previous segment of this channel
            if (this.hdrFPosNextChSegmentHdr[chID] != INVALID_FILE_POS) {
                this.file.BaseStream.Seek(this.hdrFPosNextChSegmentHdr[chID], System.IO.SeekOrigin.Begin);
                WriteField(fieldSize, "FPosNextChSegmentHdr", this.fPosSegmentHdr.ToString());
                this.file.BaseStream.Seek(0, System.IO.SeekOrigin.End);
            }


            WriteTagField(SEGMENT_TAG);
            WriteField(fieldSize, "ChID", chID.ToString());

            // write file back pointers to prvious segment, use invalide if first seg
            WriteField(fieldSize, "FPosPreviousSegmentHdr", this.fPosPreviousSegmentHdr.ToString());
            // Order matters: the old value is written first and then replaced by this segment's
            // position. The update below reads this value, so the per-channel back pointer becomes
            // this segment too.
            this.fPosPreviousSegmentHdr = this.fPosSegmentHdr;

            if (!this.fPosPreviousChSegmentHdr.ContainsKey(chID))
                this.fPosPreviousChSegmentHdr.Add(chID, INVALID_FILE_POS);

            WriteField(fieldSize, "FPosPreviousChSegmentHdr", this.fPosPreviousChSegmentHdr[chID].ToString());
            this.fPosPreviousChSegmentHdr[chID] = fPosPreviousSegmentHdr;

            // save pos for writing FPosNextSegmentHdr / FPosNextChSegmentHdr when next seg comes in
            this.hdrFPosNextSegmentHdr = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosNextSegmentHdr", INVALID_FILE_POS.ToString());

            this.hdrFPosNextChSegmentHdr[chID] = this.file.BaseStream.Position;
            WriteField(fieldSize, "FPosNextChSegmentHdr", INVALID_FILE_POS.ToString());

            WriteField(fieldSize, "TimeStamp", timeStamp.ToString());
            WriteField(fieldSize, "Size", data.Length.ToString());

            for (int i1 = 0; i1 < data.Length; i1++) {
                this.file.Write(data[i1]);
            }
        }



        /// <summary>
        /// Each field takes exactly size characters: name=value padded with spaces to size-2, then
        /// CRLF. For size 50 and name FileID, a value of 41 or more characters is cut to 41, giving
        /// 6 + 1 + 41 = 48 characters plus CRLF. An empty value writes the name without '='; a null
        /// value throws before anything is written.
        /// </summary>
        private void WriteField(int size, string name, string value) {
            string s;
            if(value.Length == 0) {
                s = name;
            } else if( value.Length + name.Length + 3 >= size) {
                s = name + RawDataIO.delimiter + value.Substring(0,size-name.Length-3);
            } else {
                s = name + RawDataIO.delimiter + value;
            }
            s = s.PadRight(size-RawDataIO.eol.Length, ' ');
            s += RawDataIO.eol;
            // BinaryWriter's default UTF-8 encoding writes ASCII characters as one byte each,
            // which the byte offsets depend on.
            this.file.Write(s.ToCharArray());
        }


        private void WriteTagField( string name ) {
            string s = name + RawDataIO.eol;
            this.file.Write(s.ToCharArray());
        }
    }
}
