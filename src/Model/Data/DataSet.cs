
/*
 * Describes recorded data: a stream is a name plus a value type, a sample is a time in seconds
 * plus one value per stream in the set's stream order, and a data set is a list of samples.
 * Samples may be added while others read, because enumeration walks a copy. A set marked corrupt
 * raises DataSetIsCorreupt once a reader has gone through every sample.
 */
namespace TorteDex.SensorExplorer.Model.Data
{
  /// <summary>
  /// DataStream does not override Equals, so two streams with the same name and type are still
  /// distinct when matched elsewhere.
  /// </summary>
  [Serializable]
  public class DataStream
  {
    public DataStream(string name, Type type)
    {
      Name = name;
      Type = type;
    }

    public string Name { get; }
    public Type Type { get; }
  }

  [Serializable]
  public class DataSample
  {
    public DataSample(double timeInSeconds, object[] values)
    {
      TimeInSeconds = timeInSeconds;
      Values = values;
    }

    public double TimeInSeconds { get; }
    public object[] Values { get; }
  }

  public interface IDataSet
  {
    string Name { get; }
    DataStream[] DataStreams { get; }
    IEnumerable<DataSample> Samples { get; }
    int SampleCount { get; }
    event EventHandler DataSetIsCorreupt;
  }

  [Serializable]
  public class DataSet : IDataSet
  {
    private readonly List<DataSample> _samples = new List<DataSample>();

    public DataSet(string name, DataStream[] dataStreams)
    {
      Name = name;
      DataStreams = dataStreams;
    }

    /// <summary>
    /// Handlers are not serialized, so a deserialized set starts with none.
    /// </summary>
    [field: NonSerialized]
    public event EventHandler DataSetIsCorreupt;

    public string Name { get; }
    public DataStream[] DataStreams { get; }

    public bool IsCorrupt { get; set; }

    public IEnumerable<DataSample> Samples
    {
      get
      {
        // A snapshot taken at the start, so samples added during the loop are not seen and the
        // list is never changed under its enumerator.
        foreach (var sample in _samples.ToArray()) yield return sample;
        // Runs only when the reader enumerates to the end; a reader that stops early, such as
        // through Take, never reaches it.
        if (IsCorrupt && DataSetIsCorreupt != null) DataSetIsCorreupt(this, EventArgs.Empty);
      }
    }

    public int SampleCount => _samples.Count;

    public void AddSample(double timeInSeconds, object[] values) => _samples.Add(new DataSample(timeInSeconds, values));

    public void ClearSamples() => _samples.Clear();
  }
}
