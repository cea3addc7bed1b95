
/*
 * Records live samples into a new data set between StartNewRecording and StopRecording, then adds
 * the finished set to the project through the data system. Samples arrive through the data
 * system's LiveSampleReceived event, which the logger subscribes to for its whole life, and are
 * timed in seconds from the start of the recording or from the last Reset.
 */
namespace TorteDex.SensorExplorer.Model.Data
{
  public enum DataLoggingMode { NotRecording, Recording }

  public interface IDataLogger : INotifyPropertyChanged
  {
    DataLoggingMode CurrentMode { get; }
    bool IsRecording { get; }
    void StartNewRecording();
    void StopRecording();
    void Reset();
  }

  public class DataLogger : IDataLogger
  {
    private readonly IDataSystem _dataSystem;
    private readonly ILoggingSystem _log;
    private DataSet _recording;
    private DateTime _recordingStart;
    private int _recordingCount;

    public DataLogger(IDataSystem dataSystem, ILoggingSystem log)
    {
      _dataSystem = dataSystem;
      _log = log;
      _dataSystem.LiveSampleReceived += DataSystemLiveSampleReceived;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public DataLoggingMode CurrentMode { get; private set; }
    public bool IsRecording => CurrentMode == DataLoggingMode.Recording;

    public void StartNewRecording()
    {
      if (IsRecording) return;
      // Recordings are numbered from 1 per logger instance; the stream list is copied as it stands
      // now, so streams added later are not recorded.
      _recording = new DataSet("Recording " + ++_recordingCount, _dataSystem.DataStreams.ToArray());
      _recordingStart = DateTime.Now;
      ChangeMode(DataLoggingMode.Recording);
      _log.AppendLog(LogLevel.Info, "Data Logger", "Recording '" + _recording.Name + "' started.");
    }

    public void StopRecording()
    {
      if (!IsRecording) return;
      ChangeMode(DataLoggingMode.NotRecording);
      _log.AppendLog(LogLevel.Info, "Data Logger", "Recording '" + _recording.Name + "' stopped.");
      // The set is handed to the data system only when recording stops, and the logger then drops
      // its reference.
      _dataSystem.LoadDataSet(_recording);
      _recording = null;
    }

    public void Reset()
    {
      if (!IsRecording) return;
      // Empties the current recording and restarts its clock while keeping its name and streams;
      // while idle it does nothing.
      _recording.ClearSamples();
      _recordingStart = DateTime.Now;
    }

    private void ChangeMode(DataLoggingMode mode)
    {
      CurrentMode = mode;
      // Raised under the name IsRecording, which is derived from CurrentMode.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRecording"));
    }

    private void DataSystemLiveSampleReceived(object sender, DoubleValueEventArgs<DataStream[], object[]> e)
    {
      // Samples are ignored while idle and while the data system is in playback mode.
      if (!IsRecording || _dataSystem.DataMode != DataMode.LiveData) return;
      var values = DataSystem.ValuesOf(_recording.DataStreams, e.Item1, e.Item2);
      // Picks this recording's streams out of the incoming sample by reference; a sample that
      // carries none of them gives only nulls and is dropped.
      if (values.Any(v => v != null)) _recording.AddSample((DateTime.Now - _recordingStart).TotalSeconds, values);
    }
  }
}
