/*
 * Turns a data set into tab-delimited text, either as a short preview or as a full file, and
 * supplies the component names and numeric parts that the importer also relies on. Typed values
 * span one column per component, other values one double column, and a missing value gets empty
 * cells of the same width. Lines are produced lazily, so the data set is read only as far as the
 * caller consumes them.
 */
using TorteDex.Maths.Navigation;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.Systems;

namespace TorteDex.SensorExplorer.Model.Data.Export
{
  public interface IDataExporter
  {
    bool SupportsDataPreview { get; }
    event EventHandler DataSetIsCorreupt;
    string RetrieveExportedDataLogPreview(IDataSet dataSet, Dictionary<string, object> options, IProgram program, ISensorSystem sensorSystem);
    void ExportDataLog(IDataSet dataSet, Dictionary<string, object> options, IProgram program, ISensorSystem sensorSystem, Action<double> progress);
  }

  // Writes a header of "Time" and "<stream>.<component>" columns, then a tab-delimited line per sample.
  public class TabDelimitedDataExporter : IDataExporter
  {
    public const string FileNameOption = "FileName";
    private const int PreviewLineCount = 20;

    public bool SupportsDataPreview => true;
    public event EventHandler DataSetIsCorreupt;

    public static string[] ComponentNames(Type type)
    {
      // YawPitchRoll and Attitude share the same three names; the importer's type list has no
      // Attitude, so such a column group reads back as YawPitchRoll.
      if (type == typeof(YawPitchRoll) || type == typeof(Attitude)) return new[] { "Yaw", "Pitch", "Roll" };
      if (type == typeof(Vector3)) return new[] { "X", "Y", "Z" };
      if (type == typeof(Location)) return new[] { "Latitude", "Longitude", "Altitude" };
      // An empty array stands for one unnamed column; callers widen it with Math.Max(1, length).
      return new string[0];
    }

    public static double[] Components(object value)
    {
      // Angles are written in degrees, and Attitude goes through its yaw-pitch-roll form; a
      // Location gives its Lla components.
      if (value is YawPitchRoll) return ((YawPitchRoll)value).ToVector3InDegs().Components;
      if (value is Attitude) return ((Attitude)value).AsYpr.ToVector3InDegs().Components;
      if (value is Location) return ((Location)value).Lla.Components;
      if (value is Vector) return ((Vector)value).Components;
      // Anything else must unbox as a double; a boxed int or float throws InvalidCastException.
      return new[] { (double)value };
    }

    // The preview reads only its first rows, so it leaves a corrupt data set to the export to report.
    public string RetrieveExportedDataLogPreview(IDataSet dataSet, Dictionary<string, object> options, IProgram program, ISensorSystem sensorSystem) => string.Join("\n", Lines(dataSet, dataSet.Samples.Take(PreviewLineCount)));

    public void ExportDataLog(IDataSet dataSet, Dictionary<string, object> options, IProgram program, ISensorSystem sensorSystem, Action<double> progress)
    {
      StreamWriter writer;
      try
      {
        // Any failure to open the file comes out as an ArgumentException with the path and the
        // reason and the original as inner exception; an ArgumentException from the constructor
        // passes through unchanged.
        writer = new StreamWriter((string)options[FileNameOption]);
      }
      catch (Exception e)
      {
        if (e is ArgumentException) throw;
        throw new ArgumentException(string.Format("Unable to write the file '{0}': {1}", options[FileNameOption], e.Message), e);
      }
      // Reads the data set once, reporting progress only while samples remain, so that a corrupt end is reported last.
      using (writer)
      {
        var lineNumber = 0;
        foreach (var line in Lines(dataSet, dataSet.Samples))
        {
          writer.WriteLine(line);
          if (++lineNumber % 100 == 0) progress(100.0 * lineNumber / (dataSet.SampleCount + 1));
        }
      }
    }

    private static IEnumerable<string> Lines(IDataSet dataSet, IEnumerable<DataSample> samples)
    {
      // Time first, then one column per component named <stream>.<component>, or the stream's name
      // alone for a plain value.
      yield return string.Join("\t", new[] { "Time" }.Concat(dataSet.DataStreams.SelectMany(ds =>
      {
        var names = ComponentNames(ds.Type);
        return names.Length == 0 ? new[] { ds.Name } : names.Select(n => ds.Name + "." + n);
      })));
      foreach (var sample in samples)
      {
        var cells = new List<string> { Format(sample.TimeInSeconds) };
        for (var i = 0; i < dataSet.DataStreams.Length; i++)
        {
          var count = Math.Max(1, ComponentNames(dataSet.DataStreams[i].Type).Length);
          var value = sample.Values[i];
          // A Vector3 stream with no value adds three empty cells, so later columns stay aligned
          // with the header.
          cells.AddRange(value == null ? Enumerable.Repeat("", count) : Components(value).Select(Format));
        }
        yield return string.Join("\t", cells);
      }
    }

    /// <summary>
    /// Round-trip format in invariant culture, so the importer parses back the same double.
    /// </summary>
    private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);
  }
}
