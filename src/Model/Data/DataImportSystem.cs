/*
 * Imports a tab-delimited file into a new data set and hands it to the data system. The header
 * decides the streams: a run of columns named <stream>.<component> that matches the exporter's
 * component names becomes one typed stream, and any other column a double stream. Every body line
 * must fill exactly those columns; the first line that fails marks the set corrupt and stops
 * reading, keeping the samples read before it.
 */
using TorteDex.Maths.Navigation;

namespace TorteDex.SensorExplorer.Model.Data
{
  public interface IDataImportSystem
  {
    void PerformDataImport();
  }

  // Reads files in the tab-delimited exporter's format; a line that cannot be read ends the readable part.
  public class DataImportSystem : IDataImportSystem
  {
    /// <summary>
    /// Tried in this order when matching a header run; the first type whose full component list
    /// matches wins.
    /// </summary>
    private static readonly Type[] ComponentTypes = { typeof(YawPitchRoll), typeof(Vector3), typeof(Location) };
    private readonly IDataSystem _dataSystem;
    private readonly ILoggingSystem _log;
    private readonly Func<string> _askForFile;

    public DataImportSystem(IDataSystem dataSystem, ILoggingSystem log, Func<string> askForFile)
    {
      _dataSystem = dataSystem;
      _log = log;
      _askForFile = askForFile;
    }

    public void PerformDataImport()
    {
      var path = _askForFile();
      // A null path means no file was chosen, and nothing is imported.
      if (path == null) return;
      var lines = File.ReadAllLines(path);
      var header = lines[0].Split('\t');
      var streams = new List<DataStream>();
      // Column 0 is time, so streams start at column 1; the step depends on the type found, so it
      // sits at the end of the body.
      for (var column = 1; column < header.Length;)
      {
        var dot = header[column].LastIndexOf('.');
        var name = dot < 0 ? header[column] : header[column].Substring(0, dot);
        // Example: header Time, Att.Yaw, Att.Pitch, Att.Roll, Temp makes Att a YawPitchRoll stream
        // over three columns and Temp a double stream over one.
        var type = ComponentTypes.FirstOrDefault(t => TabDelimitedDataExporter.ComponentNames(t)
          .Select((c, i) => column + i < header.Length && header[column + i] == name + "." + c).All(x => x)) ?? typeof(double);
        streams.Add(new DataStream(name, type));
        column += Math.Max(1, TabDelimitedDataExporter.ComponentNames(type).Length);
      }
      var dataSet = new DataSet(Path.GetFileNameWithoutExtension(path), streams.ToArray());
      // Empty lines are skipped instead of counting as unreadable.
      foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
      {
        var sample = ReadLine(line.Split('\t'), streams);
        if (sample == null)
        {
          dataSet.IsCorrupt = true;
          break;
        }
        dataSet.AddSample(sample.TimeInSeconds, sample.Values);
      }
      _log.AppendLog(dataSet.IsCorrupt ? LogLevel.Warning : LogLevel.Info, "Import", "Imported " + path + (dataSet.IsCorrupt ? " up to a line that could not be read." : "."));
      _dataSystem.LoadDataSet(dataSet);
    }

    private static DataSample ReadLine(string[] cells, List<DataStream> streams)
    {
      double time;
      // The time cell must parse, otherwise the whole line is unreadable.
      if (!TryRead(cells[0], out time)) return null;
      var values = new object[streams.Count];
      var column = 1;
      for (var i = 0; i < streams.Count; i++)
      {
        var count = Math.Max(1, TabDelimitedDataExporter.ComponentNames(streams[i].Type).Length);
        // Too few cells left for this stream make the line unreadable.
        if (column + count > cells.Length) return null;
        var part = cells.Skip(column).Take(count).ToArray();
        column += count;
        // A stream whose cells are all empty has no value in this sample and stays null, the form
        // in which the exporter writes a missing value.
        if (part.All(c => c == "")) continue;
        var x = new double[count];
        for (var j = 0; j < count; j++)
          if (!TryRead(part[j], out x[j])) return null;
        var type = streams[i].Type;
        values[i] = type == typeof(YawPitchRoll) ? new YawPitchRoll(x[0], x[1], x[2])
          : type == typeof(Vector3) ? new Vector3(x[0], x[1], x[2])
          : type == typeof(Location) ? new Location(x[0], x[1], x[2]) : (object)x[0];
      }
      // Leftover trailing cells also make the line unreadable, so each line must have exactly the
      // header's column count.
      return column == cells.Length ? new DataSample(time, values) : null;
    }

    /// <summary>
    /// Invariant culture, so a dot is the decimal point whatever the machine's locale.
    /// </summary>
    private static bool TryRead(string text, out double value) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
  }
}
