using System;
using System.Collections.Generic;

using System.IO;

namespace Robo2FileIO {
  /// <summary>
  /// Readers keep one open BinaryReader; Open, GetFileHeader and FileGUID all assign the same
  /// field.
  /// </summary>
  public class RawDataReader : RawDataIO {
    /// <summary>
    /// Datenfeld für das Lesen der Datei
    /// </summary>
    private BinaryReader file;

    private List<RawDataRecordingHdr> recordingHdr = new List<RawDataRecordingHdr>();

    private RawDataFileHdr fileHdr;

    private Int32 currentRecordingID = -1;

    /// <summary>
    /// Verzeichnis das für eine WellID die zugehörigen Recording IDs enthält
    /// </summary>
    public Dictionary<int, List<int>> dictionaryWellIdToRecordingIds = new Dictionary<int, List<int>>();

    /// <summary>
    /// Datenfeld für die aktuelle File Position des letzten gelesenen Segment Headers
    /// </summary>
    private long fPosPreviousSegmentHdr = INVALID_FILE_POS;

    /// <summary>
    /// Datenfeld für die aktuelle File Position des letzten gelesenen Segment Headers eines Chanells
    /// </summary>
    private long fPosPreviousChSegmentHdr = INVALID_FILE_POS;

    /// <summary>
    /// Datenfeld für die aktuelle File Position des nächsten gelesenen Segment Headers 
    /// </summary>
    private long fPosNextSegmentHdr = INVALID_FILE_POS;

    /// <summary>
    /// Datenfeld für die aktuelle File Position des nächsten gelesenen Segment Headers eines Chanells
    /// </summary>
    private long fPosNextChSegmentHdr = INVALID_FILE_POS;

    private bool fileOpen;
    public RawDataFileHdr FileHdr {
      get { return fileHdr; }
    }
    public List<RawDataRecordingHdr> RecordingHdr {
      get { return recordingHdr; }
    }
    public bool FileOpen {
      get { return fileOpen; }
    }
    #region public Member

    // Konstruktor der Klasse
    public RawDataReader() {
    }

    /// <summary>
    /// öffent die angegebene Datei
    /// </summary>
    /// <param name="fileName">voller Pfad und Dateiname</param>
    public void Open(String fileName) {
      // Alle Recording Header löschen
      recordingHdr.Clear();
      // Verzeichnis löschen
      dictionaryWellIdToRecordingIds.Clear();
      // A file left open by an earlier Open is closed before the field takes the new one.
      Close();
      // File holen
      file = new BinaryReader(File.OpenRead(fileName));
      // File Header lesen
      fileHdr = ReadFileHdr();

      // Wenn es mindestens einen Recording Header gibt, alle eintragen
      if (fileHdr.FPosFirstRecordingHdr != INVALID_FILE_POS) {
        // Den ersten Recording Header lesen
        recordingHdr.Add(ReadRecordingHdr(fileHdr.FPosFirstRecordingHdr));
        // Und in das Verzeichnis eintragen
        List<int> recordingIds = new List<int>();
        recordingIds.Add(recordingHdr[0].propRecordingInfo.RecordingID);
        dictionaryWellIdToRecordingIds.Add(recordingHdr[0].propRecordingInfo.WellID, recordingIds);

        // Bereits gelesene Recording Header Positionen
        HashSet<long> visitedHdrPos = new HashSet<long>();
        // The first header counts as visited so a chain pointing back to it is caught.
        visitedHdrPos.Add(fileHdr.FPosFirstRecordingHdr);

        // Wenn noch Recording Header vorhanden sind diese auch eintragen
        while (recordingHdr[recordingHdr.Count - 1].FPosNextRecordingHdr != INVALID_FILE_POS) {
          // A next position already seen means the header chain loops; without this check the loop
          // would never end.
          if (!visitedHdrPos.Add(recordingHdr[recordingHdr.Count - 1].FPosNextRecordingHdr))
            throw new ExcFileIO("Wrong raw data recording header");
          recordingHdr.Add(ReadRecordingHdr(recordingHdr[recordingHdr.Count - 1].FPosNextRecordingHdr));
          // Each well gathers the recording IDs in file order.
          if (dictionaryWellIdToRecordingIds.TryGetValue(recordingHdr[recordingHdr.Count - 1].propRecordingInfo.WellID, out recordingIds)) {
            recordingIds.Add(recordingHdr[recordingHdr.Count - 1].propRecordingInfo.RecordingID);
          } else {
            recordingIds = new List<int>();
            recordingIds.Add(recordingHdr[recordingHdr.Count - 1].propRecordingInfo.RecordingID);
            dictionaryWellIdToRecordingIds.Add(recordingHdr[recordingHdr.Count - 1].propRecordingInfo.WellID, recordingIds);
          }
        }
      }
      fileOpen = true;
    }

    /// <summary>
    /// öffent die angegebene Datei und gibte die File Header zurück
    /// </summary>
    /// <param name="fileName">voller Pfad und Dateiname</param>
    /// <returns></returns>
    public RawDataFileHdr GetFileHeader(String fileName) {
      // A file opened by Open is closed first, since the field below takes its place.
      Close();
      // File holen
      using (file = new BinaryReader(File.OpenRead(fileName))) {
        // File Header lesen
        var filehdr = ReadFileHdr();
        // Close also clears fileHdr and fileOpen, so calling this on an open reader ends that
        // session too.
        Close();
        return filehdr;
      }
    }

    /// <summary>
    /// Schließt die geöffnete Datei
    /// </summary>
    public void Close() {
      fileOpen = false;
      fileHdr = null;
      if (file != null)
        file.Close();
    }

    /// <summary>
    /// Ließt die Guid einer Raw Datei aus and gibt sie zurück
    /// </summary>
    /// <param name="fileName">voller Pfad und Dateiname</param>
    /// <returns></returns>
    public Guid FileGUID(String fileName) {
      if (File.Exists(fileName)) {
        // The file field is lent to the header read and handed back, so a file opened by Open stays
        // usable afterwards.
        BinaryReader openFile = file;
        try {
          using (file = new BinaryReader(File.OpenRead(fileName))) {
            // File Header lesen
            RawDataFileHdr theHdr = ReadFileHdr();
            return theHdr.Guid;
          }
        } finally {
          file = openFile;
        }
      } else {
        // Returned when the file does not exist, so callers cannot tell a missing file from a file
        // whose header holds an all-zero Guid.
        return Guid.Empty;
      }

    }

    /// <summary>
    /// Setzt den Datenzeiger zum Anfang der in Recording ID angegebenen Datenaufzeichnung. Läßt sich die Aufzeichnung nicht finden, wird false zurückgegeben.
    /// </summary>
    /// <param name="recordingID">zu zeigende Aufzeichnung</param>
    /// <returns></returns>
    public Boolean JumpToData(Int32 recordingID) {
      for (Int32 r = 0; r < recordingHdr.Count; r++) {
        if (recordingHdr[r].propRecordingInfo.RecordingID == recordingID) {
          currentRecordingID = recordingHdr[r].propRecordingInfo.RecordingID;
          fPosNextSegmentHdr = recordingHdr[r].FPosRecordingData;
          // A recording without data has no first segment; the stream is not moved in that case.
          if (fPosNextSegmentHdr == INVALID_FILE_POS) {
            return false;
          }
          else {
            // Positions the stream on the first segment header so the ReadNextDataSegment calls
            // start there.
            file.BaseStream.Seek(recordingHdr[r].FPosRecordingData, SeekOrigin.Begin);
            return true;
          }
        }
      }
      // No recording with this ID; currentRecordingID and the stream keep their earlier values.
      return false;
    }

    /// <summary>
    /// Setzt den Datenzeiger zum Anfang der in Recording ID und Channel ID angegebenen Datenaufzeichnung. Läßt sich die Aufzeichnung oder der Kanal nicht finden, wird false zurückgegeben.
    /// </summary>
    /// <param name="recordingID">zu zeigende Aufzeichnung</param>
    /// <param name="chID">der zu findende Channel</param>
    /// <returns></returns>
    public Boolean JumpToData(Int32 recordingID, Int32 chID) {
      for (Int32 r = 0; r < recordingHdr.Count; r++) {
        if (recordingHdr[r].propRecordingInfo.RecordingID == recordingID) {
          currentRecordingID = recordingHdr[r].propRecordingInfo.RecordingID;
          fPosNextSegmentHdr = recordingHdr[r].FPosRecordingData;
          if (fPosNextSegmentHdr == INVALID_FILE_POS) {
            return false;
          } else {
            // CheckSegHdr moves the stream, so the seek below puts it back at the first segment of
            // the recording.
            if (!CheckSegHdr(chID, fPosNextSegmentHdr))
              return false;

            file.BaseStream.Seek(recordingHdr[r].FPosRecordingData, SeekOrigin.Begin);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Überprüft in den Segment Headern ob ein bestimmter Kanal enthalten ist
    /// </summary>
    /// <param name="chID">zu findende Kanal ID</param>
    /// <returns></returns>
    private Boolean CheckSegHdr(Int32 chID, long posNextSegmentHeader) {
      file.BaseStream.Seek(posNextSegmentHeader, SeekOrigin.Begin);
      Int32 chIDHdr = -1;
      HashSet<long> visitedPos = new HashSet<long>();
      visitedPos.Add(posNextSegmentHeader);
      do {
        // Den logischen Channel lesen
        ReadTagField();
        // Each segment header has a fixed layout: tag, channel, four file positions, then time
        // stamp and data.
        chIDHdr = ReadIntField(fieldSize);

        // The two "previous" positions are read only to advance past them.
        ReadLongField(fieldSize);
        ReadLongField(fieldSize);
        long posNextCHSegmentHeader = ReadLongField(fieldSize);
        // Skips the time stamp field, which is not needed for the channel check.
        ReadLongField(fieldSize);

        // Only gives up when the wanted channel is absent and no further segment exists; a
        // matching last segment still counts.
        if (chIDHdr != chID && posNextCHSegmentHeader == INVALID_FILE_POS) {
          return false;
        }

        // nicht der gesuchte Kanal, zum nächsten Segment Header springen
        if (chIDHdr != chID) {
          // Stops on a segment chain that points back to a position already visited, which would
          // otherwise loop forever.
          if (!visitedPos.Add(posNextCHSegmentHeader))
            throw new ExcFileIO("Wrong raw data segment header");
          file.BaseStream.Seek(posNextCHSegmentHeader, SeekOrigin.Begin);
        }
      } while (chIDHdr != chID);
      return true;
    }

    /// <summary>
    /// Setzt den Datenzeiger zu einem TimeStamp. Übergeben wird die recordingID und der gewünschte TimeStamp in Ticks
    /// </summary>
    /// <param name="recordingID">Aufnahme ID in der gesucht werden sollen</param>
    /// <param name="timeStamp">Timestamp für den das Segment gefunden werden soll</param>
    /// <returns></returns>
    public Boolean JumpToDataTS(Int32 recordingID, Int64 timeStamp) {
      if (JumpToData(recordingID)) {
        RawDataSegment theSegment = ReadNextDataSegment();
        int chID = theSegment.ChID;
        Int64 start = theSegment.TimeStamp;
        // Indexes recordingHdr by recordingID and ChannelInfo by the segment's channel, so this
        // assumes recording IDs match list positions; the end is start plus sample count times
        // Tick, e.g. 1000 samples at Tick 20 give start + 20000.
        Int64 end = start + theSegment.Data.Length * recordingHdr[recordingID].propAmplifier.ChannelInfo[chID].Tick;
        // The time lies in the first segment, so the stream is reset to the start of the
        // recording.
        if (timeStamp < end) {
          //den Stream wieder auf das erste Segment setzen
          return JumpToData(recordingID);
        } else {
          //gesuchts Segment wird durch Überlaufen der vorhandenen Segmente gesucht
          do {
            theSegment = ReadNextDataSegment(chID);
            // The channel has no later segment, so the time lies past the end of the recording.
            if (theSegment == null)
              return false;
            start = theSegment.TimeStamp;
            end = start + theSegment.Data.Length * recordingHdr[recordingID].propAmplifier.ChannelInfo[chID].Tick;
          } while (timeStamp > end);
          //Setzten des dateipointers auf das gefunden Segment
          ReadPreviousDataSegment();
          return true;
        }
      } else {
        return false;
      }
    }

    /// <summary>
    /// Liest eine gesamte Recording und gibt das komplette gelesenen Segment zurück.
    /// </summary>
    /// <param name="recID">Recording ID, die eingelesen werden soll</param>
    /// <param name="chID">Kanal ID, die eingelesen werden soll</param>
    /// <returns></returns>
    public RawDataSegment ReadRecording(Int32 recID, Int32 chID) {
      //Weg in das erste Segment der Recording
      if (JumpToData(recID)) {
        // Returns null when the channel has no segment in this recording; later segments are
        // appended to this one.
        RawDataSegment curSegment = ReadNextDataSegment(chID);
        //Abfrage ob der Channel in der Recording enhalten ist 
        bool end = (curSegment == null);
        while (!end) {
          RawDataSegment tempSegment = ReadNextDataSegment(chID);
          //die Segmente aneinanderhängen
          if (tempSegment != null) {
            curSegment.AppendData(tempSegment.Data);
          }
          else {
            end = true;
          }
        }
        return curSegment;
      } else {
        return null;
      }
    }

    /// <summary>
    /// Liest ein Segment Hierarchie und springen von einem Segment zum nächsten. Gibt das Segement zurück.
    /// </summary>
    /// <returns></returns>
    public RawDataSegment ReadNextDataSegment() {
      // Set by the previous read when the last segment of the recording has been reached.
      if (fPosNextSegmentHdr == INVALID_FILE_POS)
        return null;

      var curSegment = new RawDataSegment();
      curSegment.RecordingID = currentRecordingID;
      ReadTagField();
      curSegment.ChID = ReadIntField(fieldSize);
      // recordingHdr is indexed by currentRecordingID, not searched by ID, so this relies on the
      // recording ID equalling its position in the list.
      curSegment.Tick = recordingHdr[currentRecordingID].propAmplifier.ChannelInfo[curSegment.ChID].Tick;
      fPosPreviousSegmentHdr = ReadLongField(fieldSize);
      fPosPreviousChSegmentHdr = ReadLongField(fieldSize);
      fPosNextSegmentHdr = ReadLongField(fieldSize);
      fPosNextChSegmentHdr = ReadLongField(fieldSize);
      curSegment.TimeStamp = ReadLongField(fieldSize);
      curSegment.Data = ReadSegmentData();
      return curSegment;
    }

    /// <summary>
    /// Springt von einem Kanalsegment zum nächsten. Das aktuelle Segment wird zurückgegeben.
    /// </summary>
    /// <param name="chID">der aktuell zu lesende Channel</param>
    /// <returns></returns>
    public RawDataSegment ReadNextDataSegment(Int32 chID) {
      if (fPosNextSegmentHdr == INVALID_FILE_POS)
        return null;

      RawDataSegment curSegment = new RawDataSegment();
      HashSet<long> visitedPos = new HashSet<long>();
      // Seeds the loop guard with the position where the search starts.
      visitedPos.Add(file.BaseStream.Position);
      do {
        curSegment.RecordingID = currentRecordingID;
        ReadTagField();
        curSegment.ChID = ReadIntField(fieldSize);
        
        fPosPreviousSegmentHdr = ReadLongField(fieldSize);
        fPosPreviousChSegmentHdr = ReadLongField(fieldSize);
        fPosNextSegmentHdr = ReadLongField(fieldSize);
        fPosNextChSegmentHdr = ReadLongField(fieldSize);
        // Only gives up when the wanted channel is absent and no further segment exists; a
        // matching last segment is still read.
        if (curSegment.ChID != chID && fPosNextSegmentHdr == INVALID_FILE_POS) {
          return null;
        }
        if (curSegment.ChID != chID) {
          // The same loop guard as in CheckSegHdr, for segments of other channels that are skipped
          // while searching for chID.
          if (!visitedPos.Add(fPosNextSegmentHdr))
            throw new ExcFileIO("Wrong raw data segment header");
          file.BaseStream.Seek(fPosNextSegmentHdr, SeekOrigin.Begin);
        }
      } while (curSegment.ChID != chID);
      curSegment.TimeStamp = ReadLongField(fieldSize);
      curSegment.Tick = recordingHdr[currentRecordingID].propAmplifier.ChannelInfo[curSegment.ChID].Tick;
      curSegment.Data = ReadSegmentData();
      // Seeks to this channel's next segment so that repeated calls walk one channel's chain;
      // otherwise the stream stays just after the data.
      if (fPosNextChSegmentHdr != INVALID_FILE_POS) {
        file.BaseStream.Seek(fPosNextChSegmentHdr, SeekOrigin.Begin);
      }
      return curSegment;
    }

    /// <summary>
    /// Springt von einem Kanalsegment zum vorherigen. Das gefundenen Segment wird zurückgegeben.
    /// </summary>
    /// <returns></returns>
    public RawDataSegment ReadPreviousDataSegment() {
      // Stays invalid until a segment has been read, and also at the first segment.
      if (fPosPreviousSegmentHdr == INVALID_FILE_POS)
        return null;

      RawDataSegment curSegment = new RawDataSegment();
      file.BaseStream.Seek(fPosPreviousSegmentHdr, SeekOrigin.Begin);
      curSegment.RecordingID = currentRecordingID;
      ReadTagField();
      curSegment.ChID = ReadIntField(fieldSize);
      fPosPreviousSegmentHdr = ReadLongField(fieldSize);
      fPosPreviousChSegmentHdr = ReadLongField(fieldSize);
      fPosNextSegmentHdr = ReadLongField(fieldSize);
      fPosNextChSegmentHdr = ReadLongField(fieldSize);
      curSegment.TimeStamp = ReadLongField(fieldSize);
      curSegment.Tick = recordingHdr[currentRecordingID].propAmplifier.ChannelInfo[curSegment.ChID].Tick;
      curSegment.Data = ReadSegmentData();
      return curSegment;
    }
    #endregion

    #region private Member

    /// <summary>
    /// Liest den File Header
    /// </summary>
    /// <returns></returns>
    private RawDataFileHdr ReadFileHdr() {
      RawDataFileHdr fileHdr = new RawDataFileHdr();

      // Den Tag für den File Header lesen
      String tag = ReadTagField();

      // Eine gültige Raw Data Datei hat am Anfang den Tag FileMagic
      if (tag != RawDataIO.FileMagic)
        throw new ExcFileIO("Not a raw data file");
      // Das Magic Wort für die Datei lesen
      fileHdr.Magic = ReadStringField(fieldSize);
      // Die Dateiversion lesen
      fileHdr.FileVersion = ReadIntField(fieldSize);
      // Den Datei Position des ersten Recording Header erfragen
      fileHdr.FPosFirstRecordingHdr = ReadLongField(fieldSize);
      // Den Datei Position des letzten Recording Header erfragen
      fileHdr.FPosLastRecordingHdr = ReadLongField(fieldSize);
      // Two fields whose values are not used are skipped to keep the fixed field layout.
      ReadStringField(fieldSize);
      ReadStringField(fieldSize);
      fileHdr.ProgramVersion = ReadStringField(fieldSize);
      // A Guid string that cannot be parsed is reported as a damaged header instead of a format
      // error.
      try {
        fileHdr.Guid = new Guid(ReadStringField(fieldSize));
      } catch (FormatException) {
        throw new ExcFileIO("Wrong raw data file header");
      }
      // The comment has its own field size, unlike the 50-character fields before it.
      fileHdr.Comment = ReadStringField(fieldCommentSize);
      return fileHdr;
    }

    /// <summary>
    /// Liest den Recording Header an der angegebenen Datei Position
    /// </summary>
    /// <param name="fPos">File Position des Recording Header Tag</param>
    /// <returns></returns>
    private RawDataRecordingHdr ReadRecordingHdr(Int64 fPos) {
      // Datei Pointer auf die Stelle des Recording Header setzen
      file.BaseStream.Seek(fPos, SeekOrigin.Begin);

      RawDataRecordingHdr recordingHdr = new RawDataRecordingHdr();
      recordingHdr.propRecordingInfo = new RoboPropDll.PropRecordingInfo();
      recordingHdr.propAmplifier = new RoboPropDll.PropAmplifier();

      // Recording Header-Tag lesen
      String tag = ReadTagField();
      if (tag != RawDataIO.RECORDING_TAG)
        throw new ExcFileIO("Wrong raw data recording header");
      recordingHdr.propRecordingInfo.WellID = ReadIntField(fieldSize);
      recordingHdr.propRecordingInfo.RecordingID = ReadIntField(fieldSize);
      recordingHdr.propRecordingInfo.WellRecordingID = ReadIntField(fieldSize);
      // The time stamp fields are 100 characters wide; every other field here is 50.
      recordingHdr.SetTimestampStartFromString(ReadStringField(fieldSizeTS));
      recordingHdr.SetTimestampStopFromString(ReadStringField(fieldSizeTS));
      recordingHdr.propRecordingInfo.Group = ReadIntField(fieldSize);
      recordingHdr.propRecordingInfo.Series = ReadIntField(fieldSize);
      recordingHdr.RecordingTypeAS = ReadStringField(fieldSize);
      recordingHdr.RecordingTagAS = ReadStringField(fieldSize);
      recordingHdr.RecordingModeAS = ReadStringField(fieldSize);
      recordingHdr.propRecordingInfo.HWSampleRate = ReadIntField(fieldSize);
      recordingHdr.FPosRecordingData = ReadLongField(fieldSize);
      recordingHdr.FPosRecordingTrailer = ReadLongField(fieldSize);
      recordingHdr.FPosPreviousRecordingHdr = ReadLongField(fieldSize);
      recordingHdr.FPosNextRecordingHdr = ReadLongField(fieldSize);
      // A field whose value is not used, skipped to reach the channel count.
      ReadStringField(fieldSize);
      Int32 countChannels = ReadIntField(fieldSize);
      for (int i = 0; i < countChannels; i++) {
        RoboPropDll.PropChannel channel = new RoboPropDll.PropChannel();

        channel.ID = ReadIntField(fieldSize);
        channel.SampleRate = ReadIntField(fieldSize);
        channel.Range = ReadIntField(fieldSize);
        channel.Resolution = ReadIntField(fieldSize);
        channel.Gain = ReadIntField(fieldSize);
        // Enum.Parse throws when the stored text is not an enChannelUnit name.
        channel.ChUnit = (RoboPropDll.enChannelUnit)Enum.Parse(typeof(RoboPropDll.enChannelUnit), ReadStringField(fieldSize));
        recordingHdr.propAmplifier.AddChannelInfo(channel.ID, channel);
      }
      return recordingHdr;
    }

    /// <summary>
    /// Liest die Datenlänge und die Daten eines Segments
    /// </summary>
    /// <returns></returns>
    private Int32[] ReadSegmentData() {
      Int32 dataLen = ReadIntField(fieldSize);
      Stream stream = file.BaseStream;
      // Rejects negative lengths and lengths larger than the bytes left in the file, so a corrupt
      // count cannot allocate a huge array.
      if (dataLen < 0 || dataLen > (stream.Length - stream.Position) / sizeof(Int32))
        throw new ExcFileIO("Wrong raw data segment");
      Int32[] data = new Int32[dataLen];
      for (Int32 i = 0; i < dataLen; i++)
        data[i] = file.ReadInt32();
      return data;
    }

    /// <summary>
    /// Liest das Tag Feld
    /// </summary>
    /// <returns></returns>
    private String ReadTagField() {
      Char[] b = file.ReadChars(RawDataIO.TAG_FIELD_SIZE);
      String s = new String(b);
      // Only trailing padding is removed, so the comparisons with the tag constants depend on it.
      return s.TrimEnd();
    }

    /// <summary>
    /// Liest den Feldnamen
    /// </summary>
    /// <param name="fieldSize">Länge des Feldes</param>
    /// <returns></returns>
    private String ReadFieldName(Int32 fieldSize) {
      Char[] b = file.ReadChars(fieldSize);
      String s = new String(b);
      s = s.Trim();
      String[] items = s.Split(delimiter);
      return items[0];
    }

    /// <summary>
    /// Liest das Feld als String
    /// </summary>
    /// <param name="fieldSize">Länge des Feldes</param>
    /// <returns></returns>
    private String ReadStringField(Int32 fieldSize) {
      Char[] b = file.ReadChars(fieldSize);
      String s = new String(b);
      s = s.Trim();
      String[] items = s.Split(delimiter);
      // Fields are stored as "name=value"; without '=' the result is an empty string.
      if (items.Length > 1) {
        return items[1];
      }
      return "";
    }

    /// <summary>
    /// Liest das Feld als Int32
    /// </summary>
    /// <param name="fieldSize">Länge des Feldes</param>
    /// <returns></returns>
    private Int32 ReadIntField(Int32 fieldSize) {
      Char[] b = file.ReadChars(fieldSize);
      String s = new String(b);
      // Unlike ReadStringField the text is not trimmed; Int32.Parse still accepts leading and
      // trailing blanks.
      String[] items = s.Split(delimiter);
      // Without '=' the value is 0, which also matches INVALID_FILE_POS only if that constant is
      // 0.
      if (items.Length > 1)
        return Int32.Parse(items[1]);
      return 0;
    }

    /// <summary>
    /// Liest das Feld als Int64
    /// </summary>
    /// <param name="fieldSize">Länge des Feldes</param>
    /// <returns></returns>
    private Int64 ReadLongField(Int32 fieldSize) {
      Char[] b = file.ReadChars(fieldSize);
      String s = new String(b);
      String[] items = s.Split(delimiter);
      if (items.Length > 1)
        return Int64.Parse(items[1]);
      return 0;
    }

    /// <summary>
    /// Liest das Feld als Double
    /// </summary>
    /// <param name="fieldSize">Länge des Feldes</param>
    /// <returns></returns>
    private double ReadDoubleField(Int32 fieldSize) {
      Char[] b = file.ReadChars(fieldSize);
      String s = new String(b);
      String[] items = s.Split(delimiter);
      if (items.Length > 1)
        return double.Parse(items[1]);
      return 0;
    }
    #endregion
  }


  /// <summary>
  /// Enumeration of the unit that can be used by e.g. the raw data stream.
  /// </summary>
  public enum enDataChannelUnit {
    /// <summary>
    /// nV - Nanovolt
    /// </summary>
    nV,
    /// <summary>
    /// pA - Picoampere
    /// </summary>
    pA
  }
}
