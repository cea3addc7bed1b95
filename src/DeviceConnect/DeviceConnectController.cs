/*
 * Fills the device connection view with the available connection types. When the user asks to
 * connect, it finds the sensor package whose display name equals the selected type's name. It then
 * asks the sensor system to connect using that type's connection parameters and the package found.
 */
using System;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.DeviceConnect;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Views.Device;
using TorteDex.SensorExplorer.Model.Extensions;
using System.Linq;

namespace TorteDex.SensorExplorer.Controllers.DeviceConnect
{
  public class DeviceConnectController
  {
    public delegate string DetermineSensorName(Sensor sensor);
    private readonly IDeviceConnectView _deviceConnectView;
    private readonly IDeviceConnectTypes _deviceConnectTypes;
    private readonly IElementRepository _elementRepository;
    private readonly ISensorSystem _sensorSystem;
    private readonly DetermineSensorName _determineSensorNameMethod;
    private readonly Action<string> _updateStatus;

    public DeviceConnectController (IDeviceConnectView deviceConnectView, IDeviceConnectTypes deviceConnectTypes,
      IElementRepository elementRepository, ISensorSystem sensorSystem, DetermineSensorName determineSensorNameMethod)
    {
      _deviceConnectView = deviceConnectView;
      _deviceConnectTypes = deviceConnectTypes;
      _elementRepository = elementRepository;
      _sensorSystem = sensorSystem;
      _determineSensorNameMethod = determineSensorNameMethod;

      // The types are loaded once at construction, so later changes to the available types do not
      // reach the view.
      _deviceConnectView.LoadAvailableDeviceTypes (_deviceConnectTypes.GetAvailableDeviceConnectTypes ());
      _deviceConnectView.RequestToConnect += DeviceConnectViewRequestToConnect;
    }

    private void DeviceConnectViewRequestToConnect (object sender, EventArgs e)
    {
      // Locate the package factory for the selected device type
      var packageFactory = _elementRepository.RetrieveElementList(Model.Common.DevicePackageTypeId).Cast<ISensorPackageV1>().Where(x => x.DispayName == _deviceConnectView.SelectedDeviceConnectType.Name).First();

      _sensorSystem.ConnectToSensor(_deviceConnectView.SelectedDeviceConnectType.ConnectionParameters, packageFactory, null);
    }
  }
}
