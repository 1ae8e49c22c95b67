/*
 * Writes a demo .r2d file to the given path and then reads it back, printing what was stored.
 * Write sets the file header, then for each of two recordings of well 5 writes a recording header
 * with two channels, interleaves the segments of both channels and stamps the stop time before the
 * next recording starts. Read prints each recording's header, the joined samples of each channel
 * and the recordings per well, and then finds the segment that holds one point in time.
 */
using System;
using System.Collections.Generic;
using Robo2FileIO;
using RoboPropDll;

namespace Robo2FileIO.Example {
    /// <summary>
    /// Writes a small .r2d file with RawDataWriter, then reads all of it back with RawDataReader.
    /// </summary>
    public static class Program {
        /// <summary>
        /// Each channel gets three segments of four samples per recording, so the joined data of a
        /// channel holds 12 samples.
        /// </summary>
        const int SegmentsPerChannel = 3;
        const int SamplesPerSegment = 4;

        public static int Main(string[] args) {
            // Any argument count other than one prints the usage line and exits with code 1.
            if (args.Length != 1) {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE.r2d");
                return 1;
            }
            Write(args[0]);
            Read(args[0]);
            return 0;
        }

        static void Write(string fileName) {
            var writer = new RawDataWriter(fileName, false);
            // The file header is written before any recording header, the order every caller shown
            // here keeps.
            writer.WriteFileHdr(new RawDataFileHdr {
                ProgramVersion = "example 1.0", Guid = Guid.NewGuid(),
                Comment = "two recordings of well 5", CreateDate = DateTime.Now
            });
            DateTime start = DateTime.Now;
            for (int rec = 0; rec < 2; rec++) {
                var hdr = new RawDataRecordingHdr();
                hdr.propRecordingInfo = new PropRecordingInfo {
                    WellID = 5, RecordingID = rec, WellRecordingID = rec + 1,
                    TimestampStart = start.AddSeconds(rec * 10), RecType = enRecordingType.Continuous,
                    RecTag = enRecordingTag.None, RecMode = enRecordingMode.VoltageClamp, HWSampleRate = 50000
                };
                hdr.propAmplifier = new PropAmplifier();
                // Tick comes from SampleRate: channel 0 has 1000000 / 50000 = 20 us per sample and
                // channel 1 has 1000000 / 10000 = 100 us.
                hdr.propAmplifier.AddChannelInfo(0, new PropChannel { ID = 0, SampleRate = 50000, ChUnit = enChannelUnit.nV });
                hdr.propAmplifier.AddChannelInfo(1, new PropChannel { ID = 1, SampleRate = 10000, ChUnit = enChannelUnit.pA });
                writer.WriteRecordingHdr(hdr);

                for (int seg = 0; seg < SegmentsPerChannel; seg++) {
                    foreach (PropChannel ch in hdr.propAmplifier.ChannelInfo.Values) {
                        int[] data = new int[SamplesPerSegment];
                        for (int i = 0; i < data.Length; i++)
                            data[i] = rec * 1000 + ch.ID * 100 + seg * SamplesPerSegment + i;
                        // Timestamps are in microseconds and leave no gaps: segment 1 of channel 1
                        // starts at 1 * 4 * 100 = 400.
                        writer.WriteData(ch.ID, seg * SamplesPerSegment * ch.Tick, data);
                    }
                }
                // This sets the stop time of the recording whose header was written last, so it
                // has to come after that recording's data and before the next WriteRecordingHdr.
                writer.UpdateRecordingHeaderAfterStop(start.AddSeconds(rec * 10 + 5));
            }
            writer.Close();
        }

        static void Read(string fileName) {
            var reader = new RawDataReader();
            reader.Open(fileName);
            Console.WriteLine("file {0}: {1}", reader.FileHdr.Guid, reader.FileHdr.Comment);

            foreach (RawDataRecordingHdr hdr in reader.RecordingHdr) {
                PropRecordingInfo info = hdr.propRecordingInfo;
                Console.WriteLine("recording {0} (well {1}, well recording {2}): {3}, {4:o} to {5:o}",
                    info.RecordingID, info.WellID, info.WellRecordingID, hdr.RecordingTypeAS,
                    info.TimestampStart, info.TimestampStop);
                foreach (PropChannel ch in hdr.propAmplifier.ChannelInfo.Values) {
                    // ReadRecording joins the segments of one channel in one recording into a
                    // single RawDataSegment.
                    RawDataSegment all = reader.ReadRecording(info.RecordingID, ch.ID);
                    Console.WriteLine("  channel {0}, {1} Hz, {2}: {3}",
                        ch.ID, ch.SampleRate, ch.ChUnit, string.Join(" ", all.Data));
                }
            }
            // Each well ID maps to the IDs of its recordings; here well 5 lists 0 and 1.
            foreach (KeyValuePair<int, List<int>> well in reader.dictionaryWellIdToRecordingIds)
                Console.WriteLine("well {0}: recordings {1}", well.Key, string.Join(", ", well.Value));

            // channel 0 of recording 0 has a tick of 20 us, so its second segment starts at 80 us
            long ts = 100;
            // JumpToDataTS returns false when no segment holds the time, and then nothing is
            // printed.
            if (reader.JumpToDataTS(0, ts)) {
                RawDataSegment seg = reader.ReadNextDataSegment();
                Console.WriteLine("time {0} us of recording 0 lies in the segment of channel {1} at {2} us: {3}",
                    ts, seg.ChID, seg.TimeStamp, string.Join(" ", seg.Data));
            }
            reader.Close();
        }
    }
}
