
/*
 * Routes samples from their sources to listeners and keeps the project's data sets in the element
 * repository. A live sample is first raised as LiveSampleReceived whatever the mode or pause
 * state, then delivered to listeners only when its source matches the current mode and, for live
 * data, live data is not paused. Each listener named the streams it wants and receives their
 * values in that order, with null for any stream the sample lacks.
 */
namespace TorteDex.SensorExplorer.Model.Data
{
  public enum DataMode { LiveData, Playback }

  public interface IDataSystem
  {
    ObservableCollection<DataStream> DataStreams { get; }
    DataMode DataMode { get; }
    event EventHandler<DoubleValueEventArgs<DataStream[], object[]>> LiveSampleReceived;
    void AddDataStreamListener(Action<object, object[]> listener, object listenId, DataStream[] dataStreams);
    void ChangeDataMode(DataMode dataMode);
    void PauseLiveData();
    void ResumeLiveData();
    void PublishSample(DataStream[] dataStreams, object[] values, DataMode source);
    void LoadDataSet(IDataSet dataSet);
    void RemoveDataSet(IDataSet dataSet);
    void ExportDataRecording(IDataSet dataSet);
  }

  public class DataSystem : IDataSystem
  {
    /// <summary>
    /// Each entry holds the callback, the id passed back to it and the streams it wants; entries
    /// are only added, never removed.
    /// </summary>
    private readonly List<Tuple<Action<object, object[]>, object, DataStream[]>> _listeners = new List<Tuple<Action<object, object[]>, object, DataStream[]>>();
    private readonly IElementRepository _elementRepo;
    private readonly ILoggingSystem _log;
    private readonly Action<IDataSet> _openExportWizard;

    public DataSystem(IElementRepository elementRepo, ILoggingSystem log, Action<IDataSet> openExportWizard)
    {
      _elementRepo = elementRepo;
      _log = log;
      _openExportWizard = openExportWizard;
      DataStreams = new ObservableCollection<DataStream>();
    }

    public ObservableCollection<DataStream> DataStreams { get; }
    public DataMode DataMode { get; private set; }
    public bool IsLiveDataPaused { get; private set; }
    public event EventHandler<DoubleValueEventArgs<DataStream[], object[]>> LiveSampleReceived;

    public void AddDataStreamListener(Action<object, object[]> listener, object listenId, DataStream[] dataStreams) => _listeners.Add(Tuple.Create(listener, listenId, dataStreams));

    /// <summary>
    /// Switches which source gets through to listeners; no event is raised.
    /// </summary>
    public void ChangeDataMode(DataMode dataMode) => DataMode = dataMode;

    public void PauseLiveData() { IsLiveDataPaused = true; }

    public void ResumeLiveData() { IsLiveDataPaused = false; }

    // Hands a sample to each listener of one of its streams, in the order of the listener's streams.
    public void PublishSample(DataStream[] dataStreams, object[] values, DataMode source)
    {
      if (source == DataMode.LiveData) LiveSampleReceived?.Invoke(this, new DoubleValueEventArgs<DataStream[], object[]>(dataStreams, values));
      // In Playback mode a live sample reaches only LiveSampleReceived; in LiveData mode a live
      // sample does the same while paused.
      if (source != DataMode || (source == DataMode.LiveData && IsLiveDataPaused)) return;
      // Iterates a copy so a listener can add listeners during delivery.
      foreach (var l in _listeners.ToArray())
      {
        // A listener is called only when at least one of its streams is in this sample.
        if (!l.Item3.Any(dataStreams.Contains)) continue;
        l.Item1(l.Item2, ValuesOf(l.Item3, dataStreams, values));
      }
    }

    public static object[] ValuesOf(DataStream[] wanted, DataStream[] dataStreams, object[] values) =>
      wanted.Select(ds => Array.IndexOf(dataStreams, ds)).Select(i => i < 0 ? null : values[i]).ToArray();

    public void LoadDataSet(IDataSet dataSet)
    {
      // Adding to the repository's data-set list is what puts the set into the project.
      _elementRepo.AddElement(Common.DataSetTypeId, dataSet);
      _log.AppendLog(LogLevel.Info, "Data", "Data set '" + dataSet.Name + "' added to the project.");
    }

    public void RemoveDataSet(IDataSet dataSet)
    {
      _elementRepo.RemoveElement(Common.DataSetTypeId, dataSet);
      _log.AppendLog(LogLevel.Info, "Data", "Data set '" + dataSet.Name + "' removed from the project.");
    }

    /// <summary>
    /// Export is left to the wizard callback given at construction.
    /// </summary>
    public void ExportDataRecording(IDataSet dataSet) => _openExportWizard(dataSet);
  }
}
