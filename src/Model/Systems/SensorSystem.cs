
/*
 * Connects and disconnects sensors through their device packages. It keeps the sensors in the
 * element repository and their streams in the data system's stream list, and logs each connection
 * change. The primary selected sensor is read from the repository's current selection.
 */
namespace TorteDex.SensorExplorer.Model.Systems
{
  public interface ISensorSystem : INotifyPropertyChanged
  {
    Sensor PrimarySelectedSensor { get; }
    void ConnectToSensor(ConnectionParameters connectionParameters, ISensorPackageV1 sensorPackage, object connectOptions);
    void DisconnectSensor(Sensor sensor);
  }

  public class SensorSystem : ISensorSystem
  {
    private readonly IElementRepository _elementRepo;
    private readonly IDataSystem _dataSystem;
    private readonly ILoggingSystem _log;

    public SensorSystem(IElementRepository elementRepo, IDataSystem dataSystem, ILoggingSystem log)
    {
      _elementRepo = elementRepo;
      _dataSystem = dataSystem;
      _log = log;
      // Repeats every repository selection change as a PrimarySelectedSensor change, whether or
      // not a sensor is involved.
      _elementRepo.PrimarySelectedElementChanged += (s, e) =>
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrimarySelectedSensor"));
      };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Null when the selected element is not a Sensor.
    /// </summary>
    public Sensor PrimarySelectedSensor => _elementRepo.PrimarySelectedElement as Sensor;

    public void ConnectToSensor(ConnectionParameters connectionParameters, ISensorPackageV1 sensorPackage, object connectOptions)
    {
      var sensor = sensorPackage.ConnectToSensor(connectionParameters);
      foreach (var ds in sensor.DataStreams) _dataSystem.DataStreams.Add(ds);
      _elementRepo.AddElement(Common.SensorTypeId, sensor);
      _log.AppendLog(LogLevel.Info, "Sensors", "Connected to " + sensor.Name + " (" + sensor.Model + ").");
    }

    public void DisconnectSensor(Sensor sensor)
    {
      // First throws when no registered package can handle the sensor; the sensor's streams and
      // repository entry then stay.
      _elementRepo.RetrieveElementList(Common.DevicePackageTypeId).Cast<ISensorPackageV1>().First(p => p.CanHandleThisSensor(sensor)).DisconnectSensor(sensor);
      foreach (var ds in sensor.DataStreams) _dataSystem.DataStreams.Remove(ds);
      _elementRepo.RemoveElement(Common.SensorTypeId, sensor);
      _log.AppendLog(LogLevel.Info, "Sensors", "Disconnected from " + sensor.Name + ".");
    }
  }
}
