
/*
 * Lists the ways a device can be connected, one per sensor package held in the element repository,
 * each with its own empty connection parameters for the caller to fill in.
 */
namespace TorteDex.SensorExplorer.Model.DeviceConnect
{
  public class ConnectionParameters
  {
    public string PortName;
    public int Baudrate;
  }

  public class DeviceConnectType
  {
    public DeviceConnectType(string name)
    {
      Name = name;
      ConnectionParameters = new ConnectionParameters();
    }

    public string Name { get; }
    public ConnectionParameters ConnectionParameters { get; }
  }

  public interface IDeviceConnectTypes
  {
    IEnumerable<DeviceConnectType> GetAvailableDeviceConnectTypes();
  }

  public class DeviceConnectTypes : IDeviceConnectTypes
  {
    private readonly IElementRepository _elementRepo;

    public DeviceConnectTypes(IElementRepository elementRepo) => _elementRepo = elementRepo;

    /// <summary>
    /// Builds a fresh list and fresh parameter objects on each call, so edits to one result do not
    /// carry into the next; every element under the package id must implement ISensorPackageV1 or
    /// the cast throws InvalidCastException.
    /// </summary>
    public IEnumerable<DeviceConnectType> GetAvailableDeviceConnectTypes() => _elementRepo.RetrieveElementList(Common.DevicePackageTypeId).Cast<ISensorPackageV1>().Select(p => new DeviceConnectType(p.DispayName)).ToList();
  }
}
