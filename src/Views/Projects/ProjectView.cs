using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.Extensions;
using TorteDex.SensorExplorer.Model.Graphing;
using TorteDex.SensorExplorer.Model.Mapping;

namespace TorteDex.SensorExplorer.Views.Projects
{
  public enum RequestAction
  {
    LocationView, PlaybackLocationView, PlaybackLocationViewForSamsung, InsDevelopmentGraphs, PlaceSensorAsObjectInNewMap,
    PlaceSensorAsCameraInNewPanoramicView, Perform3dMagnetometerHardIronCorrection, Perform3dMagnetometerHardIronCorrectionNew,
    Perform2dMagnetometerHardSoftIronCorrection, PerformHsi, WriteHsiCoefficientsToSensor
  }

  public class RequestActionEventArgs : EventArgs
  {
    public RequestActionEventArgs(RequestAction actionType, object actionArguments)
    {
      ActionType = actionType;
      ActionArguments = actionArguments;
    }

    public RequestAction ActionType { get; }
    public object ActionArguments { get; }
  }

  public class UserChangedSelectedDomainObjectEventArgs : EventArgs
  {
    public UserChangedSelectedDomainObjectEventArgs(object selectedDomainObject) => SelectedDomainObject = selectedDomainObject;

    public object SelectedDomainObject { get; }
  }

  public interface IProjectView
  {
    event EventHandler<RequestActionEventArgs> RequestAction;
    event EventHandler<UserChangedSelectedDomainObjectEventArgs> UserChangedSelectedDomainObject;
    event EventHandler RequestAddSensor, RequestAddGraph, RequestNewDerivedDataStream, RequestNewMap, RequestImportDataLog;
    event EventHandler<SingleValueEventArgs<Graph>> RequestRemoveGraph;
    event EventHandler<SingleValueEventArgs<IDataSet>> RequestDeleteDataSet, RequestPlaybackDataSet, RequestExportDataSet;
    event EventHandler<SingleValueEventArgs<Sensor>> RequestDisconnectSensor, RequestPlaceAsCameraInNewMap;
    event EventHandler<DoubleValueEventArgs<Sensor, EventHandler>> RequestPerformSensorCommand;
    event EventHandler<DoubleValueEventArgs<Sensor, int>> RequestNewPollingAgent;
  }

  // A tree of the project's sensors, data sets, graphs and maps; each node's context menu raises the requests.
  public class ProjectView : TreeView, IProjectView
  {
    private static readonly string[] ElementTypeIds = { Common.SensorTypeId, Common.DataSetTypeId, Common.GraphTypeId, Common.MapTypeId };
    private readonly IElementRepository _elementRepo;

    public ProjectView(IElementRepository elementRepo)
    {
      _elementRepo = elementRepo;
      HideSelection = false;
      foreach (var id in ElementTypeIds)
      {
        var root = Nodes.Add(id + "s");
        root.Tag = id;
        _elementRepo.RegisterElementListChangedListener(id, (s, e) => RefreshNodes(root));
      }
      AfterSelect += (s, e) =>
      {
        if (UserChangedSelectedDomainObject != null)
          UserChangedSelectedDomainObject(this, new UserChangedSelectedDomainObjectEventArgs(e.Node.Tag is string ? null : e.Node.Tag));
      };
      NodeMouseClick += (s, e) =>
      {
        if (e.Button != MouseButtons.Right) return;
        SelectedNode = e.Node;
        MenuFor(e.Node.Tag).Show(this, e.Location);
      };
    }

    public event EventHandler<RequestActionEventArgs> RequestAction;
    public event EventHandler<UserChangedSelectedDomainObjectEventArgs> UserChangedSelectedDomainObject;
    public event EventHandler RequestAddSensor, RequestAddGraph, RequestNewDerivedDataStream, RequestNewMap, RequestImportDataLog;
    public event EventHandler<SingleValueEventArgs<Graph>> RequestRemoveGraph;
    public event EventHandler<SingleValueEventArgs<IDataSet>> RequestDeleteDataSet, RequestPlaybackDataSet, RequestExportDataSet;
    public event EventHandler<SingleValueEventArgs<Sensor>> RequestDisconnectSensor, RequestPlaceAsCameraInNewMap;
    public event EventHandler<DoubleValueEventArgs<Sensor, EventHandler>> RequestPerformSensorCommand;
    public event EventHandler<DoubleValueEventArgs<Sensor, int>> RequestNewPollingAgent;

    public ContextMenuStrip MenuFor(object element)
    {
      var menu = new ContextMenuStrip();
      Action<string, Action> add = (text, action) => menu.Items.Add(text, null, (s, e) => action());
      Action<string, RequestAction, object> request = (text, type, args) => add(text, () => Raise(RequestAction, new RequestActionEventArgs(type, args)));
      var sensor = element as Sensor;
      var dataSet = element as IDataSet;
      if (Common.SensorTypeId.Equals(element))
      {
        add("Add Sensor", () => Raise(RequestAddSensor, EventArgs.Empty));
        add("New Derived Data Stream", () => Raise(RequestNewDerivedDataStream, EventArgs.Empty));
      }
      else if (Common.DataSetTypeId.Equals(element)) add("Import Data Log", () => Raise(RequestImportDataLog, EventArgs.Empty));
      else if (Common.GraphTypeId.Equals(element)) add("Add Graph", () => Raise(RequestAddGraph, EventArgs.Empty));
      else if (Common.MapTypeId.Equals(element)) add("New Map", () => Raise(RequestNewMap, EventArgs.Empty));
      else if (sensor != null)
      {
        var package = _elementRepo.RetrieveElementList(Common.DevicePackageTypeId).Cast<ISensorPackageV1>().First(p => p.CanHandleThisSensor(sensor));
        foreach (var command in package.GetCommonCommandsForDevice(sensor))
        {
          var handler = command.Value;
          add(command.Key, () => Raise(RequestPerformSensorCommand, new DoubleValueEventArgs<Sensor, EventHandler>(sensor, handler)));
        }
        add("Disconnect", () => Raise(RequestDisconnectSensor, new SingleValueEventArgs<Sensor>(sensor)));
        foreach (var rate in new[] { 1, 10, 50 })
          add("New Polling Agent (" + rate + " Hz)", () => Raise(RequestNewPollingAgent, new DoubleValueEventArgs<Sensor, int>(sensor, rate)));
        add("Place As Camera In New Map", () => Raise(RequestPlaceAsCameraInNewMap, new SingleValueEventArgs<Sensor>(sensor)));
        request("Place Sensor As Object In New Map", Projects.RequestAction.PlaceSensorAsObjectInNewMap, sensor);
        request("Place Sensor As Camera In New Panoramic View", Projects.RequestAction.PlaceSensorAsCameraInNewPanoramicView, sensor);
        request("Perform HSI", Projects.RequestAction.PerformHsi, sensor);
        request("Perform 3D HSI (New)", Projects.RequestAction.Perform3dMagnetometerHardIronCorrectionNew, sensor);
        request("Perform 2D HSI", Projects.RequestAction.Perform2dMagnetometerHardSoftIronCorrection, sensor);
        request("Write HSI Coefficients", Projects.RequestAction.WriteHsiCoefficientsToSensor, sensor);
      }
      else if (dataSet != null)
      {
        add("Playback", () => Raise(RequestPlaybackDataSet, new SingleValueEventArgs<IDataSet>(dataSet)));
        add("Export", () => Raise(RequestExportDataSet, new SingleValueEventArgs<IDataSet>(dataSet)));
        add("Delete", () => Raise(RequestDeleteDataSet, new SingleValueEventArgs<IDataSet>(dataSet)));
        request("INS Development Graphs", Projects.RequestAction.InsDevelopmentGraphs, dataSet.DataStreams);
        request("View Path On Earth", Projects.RequestAction.LocationView, dataSet);
        request("Playback Path On Earth", Projects.RequestAction.PlaybackLocationView, dataSet);
        request("Playback Path For Samsung", Projects.RequestAction.PlaybackLocationViewForSamsung, dataSet);
      }
      else if (element is Graph) add("Remove Graph", () => Raise(RequestRemoveGraph, new SingleValueEventArgs<Graph>((Graph)element)));
      return menu;
    }

    public static string NameOf(object element) => element is Sensor s ? s.Name : element is IDataSet d ? d.Name : element is Graph g ? g.Name : ((Map)element).Name;

    private void Raise<T>(EventHandler<T> handler, T args) => handler?.Invoke(this, args);

    private void Raise(EventHandler handler, EventArgs args) => handler?.Invoke(this, args);

    private void RefreshNodes(TreeNode root)
    {
      root.Nodes.Clear();
      foreach (var element in _elementRepo.RetrieveElementList((string)root.Tag))
        root.Nodes.Add(new TreeNode(NameOf(element)) { Tag = element });
      root.Expand();
    }
  }
}
