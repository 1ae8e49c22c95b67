namespace Robo2FileIO {
  /// <summary>
  /// Enumeration der Typen von Eventchannels
  /// </summary>
  public enum enEvtChannelType {
    /// <summary>
    /// compound valve
    /// </summary>
    CompoundValve,
    /// <summary>
    /// voltage step
    /// </summary>
    VoltageStep,
  }
}
