
/*
 * Adapts a VN-100 device to the sensor-package contract: connecting opens the device, wraps it in
 * a Sensor with four fixed streams, and forwards each asynchronous data packet to the data system
 * as a live sample. The device object is kept as the sensor's LowLevelAccess, which the other
 * members cast back to reach it, so they only work on sensors this package created.
 */
namespace TorteDex.SensorExplorer.Model.Extensions
{
  public interface ISensorPackageV1
  {
    string DispayName { get; }
    bool CanHandleThisSensor(Sensor sensor);
    IDictionary<string, EventHandler> GetCommonCommandsForDevice(Sensor sensor);
    Sensor ConnectToSensor(ConnectionParameters connectionParameters);
    void DisconnectSensor(Sensor sensor);
  }

  public class Vn100SensorPackage : ISensorPackageV1
  {
    private readonly IDataSystem _dataSystem;

    public Vn100SensorPackage(IDataSystem dataSystem) => _dataSystem = dataSystem;

    public string DispayName => "VN-100";

    public bool CanHandleThisSensor(Sensor sensor) => sensor.LowLevelAccess is Vn100;

    public IDictionary<string, EventHandler> GetCommonCommandsForDevice(Sensor sensor)
    {
      var device = (Vn100)sensor.LowLevelAccess;
      // Offers a single command, Tare, which calls the device's Tare with true.
      return new Dictionary<string, EventHandler> { { "Tare", (s, e) => device.Tare(true) } };
    }

    public Sensor ConnectToSensor(ConnectionParameters connectionParameters)
    {
      var device = new Vn100(connectionParameters.PortName, connectionParameters.Baudrate);
      // This order must match the values array below: yaw-pitch-roll, magnetic, acceleration,
      // angular rate.
      var streams = new[]
      {
        new DataStream("Yaw Pitch Roll", typeof(YawPitchRoll)), new DataStream("Magnetic", typeof(Vector3)),
        new DataStream("Acceleration", typeof(Vector3)), new DataStream("Angular Rate", typeof(Vector3))
      };
      // The same stream objects go into the Sensor, so listeners holding them match these samples
      // by reference.
      device.AsyncDataReceived += (s, e) => _dataSystem.PublishSample(streams,
        new object[] { e.YawPitchRoll, e.MagneticField, e.Acceleration, e.AngularRate }, DataMode.LiveData);
      // The handler is attached before Connect, so packets arriving as soon as the device connects
      // already have somewhere to go.
      device.Connect();
      return new Sensor("VN-100 on " + connectionParameters.PortName, "VN-100", device, streams);
    }

    public void DisconnectSensor(Sensor sensor) => ((Vn100)sensor.LowLevelAccess).Disconnect();
  }
}
