/*
 * Round-trip tests for the .r2d writer and reader: each test writes files with RawDataWriter and
 * checks what RawDataReader gets back from them. Recording builds recording headers whose values
 * differ by ID, WriteStandardFile builds the shared fixture, and Open returns an opened reader.
 * The tests cover the file and recording headers, the well index, joining a channel's segments,
 * stepping through segments by position and by time, appending to an existing file, and rejecting
 * damaged files. Each test instance gets its own temp folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using Robo2FileIO;
using RoboPropDll;
using Xunit;

namespace Robo2FileIO.Tests {

    /// <summary>
    /// Each test writes its own .r2d files into a temp folder. The standard file holds, in well 3,
    /// recording 0 with the segments ch0@0 {1,2,3}, ch1@0 {10,11}, ch0@60 {4,5,6}, ch1@40 {12,13}
    /// and recording 1 with the one segment ch0@0 {7}. Channel 0 samples at 50000 Hz (Tick 20),
    /// channel 1 at 25000 Hz (Tick 40).
    /// </summary>
    public class RawDataFileTests : IDisposable {
        /// <summary>
        /// Its Kind is fixed as UTC, so the timestamps read back can be compared exactly with the
        /// ones written.
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
        static readonly Guid FileGuid = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        /// <summary>
        /// The folder name comes from a new GUID, so files from different test instances never
        /// share a folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "r2d-" + Guid.NewGuid().ToString("N"));

        public RawDataFileTests() {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() {
            // Deleting recursively also removes every .r2d file a test left behind.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The values are set apart by ID so the asserts can tell recordings apart: Recording(1, 3)
        /// gives well recording 101, a start of Start plus 1 minute and a stop of Start plus 2
        /// minutes. Channel 0 has a Tick of 20 us and channel 1 a Tick of 40 us.
        /// </summary>
        static RawDataRecordingHdr Recording(int id, int well) {
            var hdr = new RawDataRecordingHdr();
            hdr.propRecordingInfo = new PropRecordingInfo {
                WellID = well, RecordingID = id, WellRecordingID = id + 100, Group = 1, Series = 2,
                TimestampStart = Start.AddMinutes(id), TimestampStop = Start.AddMinutes(id + 1),
                RecType = enRecordingType.Triggered, RecTag = enRecordingTag.Tagged,
                RecMode = enRecordingMode.CurrentClamp, HWSampleRate = 50000
            };
            hdr.propAmplifier = new PropAmplifier();
            hdr.propAmplifier.AddChannelInfo(0, new PropChannel { ID = 0, SampleRate = 50000, Range = 5, Resolution = 24, Gain = 10, ChUnit = enChannelUnit.nV });
            hdr.propAmplifier.AddChannelInfo(1, new PropChannel { ID = 1, SampleRate = 25000, Range = 5, Resolution = 24, Gain = 10, ChUnit = enChannelUnit.pA });
            return hdr;
        }

        string WriteStandardFile() {
            // The file name is fixed, so each call writes over the earlier standard file in the
            // same folder.
            string path = Path.Combine(dir, "standard.r2d");
            var writer = new RawDataWriter(path, false);
            writer.WriteFileHdr(new RawDataFileHdr { ProgramVersion = "1.2.3", Guid = FileGuid, Comment = "two recordings", CreateDate = Start });
            writer.WriteRecordingHdr(Recording(0, 3));
            // The first argument is the channel ID and the second the timestamp in microseconds.
            // Channel 0's second segment at 60 follows its first, since 3 samples * 20 us = 60.
            writer.WriteData(0, 0, new int[] { 1, 2, 3 });
            writer.WriteData(1, 0, new int[] { 10, 11 });
            writer.WriteData(0, 60, new int[] { 4, 5, 6 });
            writer.WriteData(1, 40, new int[] { 12, 13 });
            // The data written after this header belongs to recording 1. With no
            // UpdateRecordingHeaderAfterStop, both recordings keep the stop time set by Recording.
            writer.WriteRecordingHdr(Recording(1, 3));
            writer.WriteData(0, 0, new int[] { 7 });
            writer.Close();
            return path;
        }

        static RawDataReader Open(string path) {
            var reader = new RawDataReader();
            reader.Open(path);
            return reader;
        }

        [Fact]
        public void WrittenFileOpensWithItsHeaders() {
            RawDataReader reader = Open(WriteStandardFile());

            Assert.Equal("1.2.3", reader.FileHdr.ProgramVersion);
            Assert.Equal(FileGuid, reader.FileHdr.Guid);
            Assert.Equal("two recordings", reader.FileHdr.Comment);
            Assert.Equal(2, reader.RecordingHdr.Count);
            for (int id = 0; id < 2; id++) {
                RawDataRecordingHdr hdr = reader.RecordingHdr[id];
                Assert.Equal(id, hdr.propRecordingInfo.RecordingID);
                Assert.Equal(3, hdr.propRecordingInfo.WellID);
                Assert.Equal(id + 100, hdr.propRecordingInfo.WellRecordingID);
                Assert.Equal(Start.AddMinutes(id), hdr.propRecordingInfo.TimestampStart);
                Assert.Equal(Start.AddMinutes(id + 1), hdr.propRecordingInfo.TimestampStop);
                // The *AS properties give the enum member names as strings.
                Assert.Equal("Triggered", hdr.RecordingTypeAS);
                Assert.Equal("Tagged", hdr.RecordingTagAS);
                Assert.Equal("CurrentClamp", hdr.RecordingModeAS);
                Assert.Equal(2, hdr.propAmplifier.NumAmpChannels);
                Assert.Equal(25000, hdr.propAmplifier.ChannelInfo[1].SampleRate);
                Assert.Equal(enChannelUnit.pA, hdr.propAmplifier.ChannelInfo[1].ChUnit);
            }
            // Both recordings sit under well 3 in the order they were written.
            Assert.Equal(new[] { 0, 1 }, reader.dictionaryWellIdToRecordingIds[3]);
            reader.Close();
        }

        [Fact]
        public void UpdateRecordingHeaderAfterStopStampsTheLatestRecording() {
            string path = Path.Combine(dir, "stop.r2d");
            var writer = new RawDataWriter(path, false);
            writer.WriteFileHdr(new RawDataFileHdr());
            writer.WriteRecordingHdr(Recording(0, 1));
            // Both headers are written before any data, so the single segment and the stop time
            // both go to recording 1.
            writer.WriteRecordingHdr(Recording(1, 1));
            writer.WriteData(0, 0, new int[] { 5 });
            writer.UpdateRecordingHeaderAfterStop(Start.AddHours(5));
            writer.Close();

            RawDataReader reader = Open(path);
            // Recording 0 keeps the stop time from Recording(0, 1); only the latest header was
            // changed.
            Assert.Equal(Start.AddMinutes(1), reader.RecordingHdr[0].propRecordingInfo.TimestampStop);
            Assert.Equal(Start.AddHours(5), reader.RecordingHdr[1].propRecordingInfo.TimestampStop);
            Assert.Equal(new[] { 5 }, reader.ReadRecording(1, 0).Data);
            reader.Close();
        }

        [Fact]
        public void WriterContinuesAnExistingFile() {
            string path = WriteStandardFile();
            // GetFileHeader reads the header without Open, which gives the position of the last
            // recording header that the append has to link from.
            long lastHdr = new RawDataReader().GetFileHeader(path).FPosLastRecordingHdr;

            var writer = new RawDataWriter(path, true);
            // The test supplies the chain state for appending: where the file header stores the
            // first and last recording positions, the previous recording header, and that header's
            // next-link field at its fixed offset.
            writer.PosInFileHdrForPosFirstRecordingHdr = RawDataIO.FixedPosInFileHdrForPosFirstRecordingHdr;
            writer.PosInFileHdrForPosLastRecordingHdr = RawDataIO.FixedPosInFileHdrForPosLastRecordingHdr;
            writer.fPosPreviousRecordingHdr = lastHdr;
            writer.hdrFPosNextRecordingHdr = lastHdr + RawDataIO.hdrFPosNextRecordingHdrOffset;
            // The new recording header is placed at the end of the file, after the data that is
            // already there.
            writer.SeekToEnd();
            writer.WriteRecordingHdr(Recording(2, 4));
            writer.WriteData(1, 0, new int[] { 21, 22 });
            writer.Close();
            // After ReOpen and SeekToEnd the next segment goes on in recording 2: channel 1 at 80
            // us follows its 2 samples * 40 us at 0.
            writer.ReOpen(path);
            writer.SeekToEnd();
            writer.WriteData(1, 80, new int[] { 23 });
            writer.Close();

            RawDataReader reader = Open(path);
            Assert.Equal(3, reader.RecordingHdr.Count);
            Assert.Equal(2, reader.RecordingHdr[2].propRecordingInfo.RecordingID);
            Assert.Equal(new[] { 2 }, reader.dictionaryWellIdToRecordingIds[4]);
            Assert.Equal(new[] { 21, 22, 23 }, reader.ReadRecording(2, 1).Data);
            // The append must leave the existing recordings readable and unchanged.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, reader.ReadRecording(0, 0).Data);
            reader.Close();
        }

        [Fact]
        public void FileHeaderAndGuidReadWithoutOpening() {
            string path = WriteStandardFile();
            var reader = new RawDataReader();

            RawDataFileHdr hdr = reader.GetFileHeader(path);
            Assert.Equal(FileGuid, hdr.Guid);
            Assert.Equal("two recordings", hdr.Comment);
            Assert.Equal(FileGuid, reader.FileGUID(path));
            // For a file that does not exist, FileGUID gives Guid.Empty instead of throwing.
            Assert.Equal(Guid.Empty, reader.FileGUID(Path.Combine(dir, "missing.r2d")));

            RawDataReader open = Open(path);
            // FileGUID also works on an open reader, and reading data still works after the call.
            Assert.Equal(FileGuid, open.FileGUID(path));
            Assert.Equal(new[] { 10, 11, 12, 13 }, open.ReadRecording(0, 1).Data);
            open.Close();

            // Reading the header on an open reader ends its session and lets a writer reopen the file.
            open = Open(path);
            Assert.Equal(FileGuid, open.GetFileHeader(path).Guid);
            // Opening a writer in append mode and closing it at once checks that the file can be
            // opened again.
            new RawDataWriter(path, true).Close();
        }

        [Fact]
        public void ReadRecordingJoinsTheSegmentsOfOneChannel() {
            RawDataReader reader = Open(WriteStandardFile());

            RawDataSegment ch1 = reader.ReadRecording(0, 1);
            Assert.Equal(new[] { 10, 11, 12, 13 }, ch1.Data);
            // Tick of the joined segment is channel 1's 1000000 / 25000 = 40 us.
            Assert.Equal(40, ch1.Tick);
            // Recording 1 has no channel 1 data, so ReadRecording returns null.
            Assert.Null(reader.ReadRecording(1, 1));
            reader.Close();
        }

        [Fact]
        public void SegmentsAreSteppedThroughFromJumpToData() {
            RawDataReader reader = Open(WriteStandardFile());

            // JumpToData(0) positions the reader before the first segment of recording 0.
            Assert.True(reader.JumpToData(0));
            RawDataSegment seg = reader.ReadNextDataSegment();
            Assert.Equal(0, seg.ChID);
            Assert.Equal(new[] { 1, 2, 3 }, seg.Data);
            // With a channel argument, ReadNextDataSegment returns the next segment of that
            // channel only.
            Assert.Equal(new[] { 10, 11 }, reader.ReadNextDataSegment(1).Data);
            // follows channel 1's own chain past the channel 0 segment
            seg = reader.ReadNextDataSegment(1);
            Assert.Equal(40, seg.TimeStamp);
            Assert.Equal(new[] { 12, 13 }, seg.Data);
            // The test expects null after recording 0's last segment, even though recording 1
            // follows it in the file.
            Assert.Null(reader.ReadNextDataSegment());
            // Stepping back gives the segment before the last one read, here channel 0 at 60.
            seg = reader.ReadPreviousDataSegment();
            Assert.Equal(0, seg.ChID);
            Assert.Equal(60, seg.TimeStamp);

            // Recording 7 does not exist, so the jump fails.
            Assert.False(reader.JumpToData(7));
            reader.Close();

            string empty = Path.Combine(dir, "empty.r2d");
            var writer = new RawDataWriter(empty, false);
            writer.WriteFileHdr(new RawDataFileHdr());
            writer.WriteRecordingHdr(Recording(0, 1));
            writer.Close();
            reader = Open(empty);
            // A recording header with no segments after it gives false as well.
            Assert.False(reader.JumpToData(0));
            reader.Close();
        }

        [Fact]
        public void JumpToDataWithChannelFindsAChannelInTheLastSegment() {
            RawDataReader reader = Open(WriteStandardFile());

            // JumpToData(recording, channel) succeeds when that channel has data in the recording.
            Assert.True(reader.JumpToData(0, 1));
            Assert.Equal(new[] { 10, 11, 12, 13 }, reader.ReadRecording(0, 1).Data);
            Assert.True(reader.JumpToData(1, 0));
            Assert.Equal(new[] { 7 }, reader.ReadNextDataSegment().Data);
            // Recording 1 only holds channel 0, so the jump to channel 1 fails.
            Assert.False(reader.JumpToData(1, 1));
            reader.Close();
        }

        [Fact]
        public void JumpToDataTSFindsTheSegmentHoldingTheTime() {
            RawDataReader reader = Open(WriteStandardFile());

            // 90 us falls in channel 0's segment that starts at 60 and spans 3 * 20 = 60 us, up to
            // 120.
            Assert.True(reader.JumpToDataTS(0, 90));
            RawDataSegment seg = reader.ReadNextDataSegment();
            Assert.Equal(60, seg.TimeStamp);
            Assert.Equal(new[] { 4, 5, 6 }, seg.Data);
            // 500 us lies past the end of every channel 0 segment, so the reader reports no match.
            Assert.False(reader.JumpToDataTS(0, 500));
            reader.Close();
        }

        [Fact]
        public void OpenRejectsDamagedFiles() {
            string notRaw = Path.Combine(dir, "notes.txt");
            File.WriteAllText(notRaw, "just some text, not a raw data file");
            // Text that is not in the .r2d format makes Open throw ExcFileIO.
            Assert.Throws<ExcFileIO>(() => new RawDataReader().Open(notRaw));

            string path = WriteStandardFile();
            RawDataFileHdr hdr = new RawDataReader().GetFileHeader(path);
            using (var stream = File.OpenWrite(path)) {
                // the second recording's next link points back at the first
                stream.Seek(hdr.FPosLastRecordingHdr + RawDataIO.hdrFPosNextRecordingHdrOffset, SeekOrigin.Begin);
                // The field is written as ASCII "FPosNextRecordingHdr=" plus the position, padded
                // to 48 characters and ended by CR LF, 50 bytes in all.
                byte[] field = Encoding.ASCII.GetBytes(("FPosNextRecordingHdr=" + hdr.FPosFirstRecordingHdr).PadRight(48) + "\r\n");
                stream.Write(field, 0, field.Length);
            }
            // Following the next links now leads back to the first recording, and Open is expected
            // to throw ExcFileIO for it.
            Assert.Throws<ExcFileIO>(() => new RawDataReader().Open(path));
        }
    }
}
