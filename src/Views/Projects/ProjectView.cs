/*
 * Defines the requests that the project tree can make and the tree that raises them. The tree has
 * one root per element type, and each root is refilled from the element repository whenever that
 * type's list changes. Selecting a node reports its element, or null for a root; a right-click
 * selects the node and shows the menu MenuFor builds for it. Simple requests go out through
 * dedicated events, while map, path and calibration requests go through RequestAction with a kind
 * and an argument.
 */
using TorteDex.SensorExplorer.Model.Mapping;
using Act = TorteDex.SensorExplorer.Views.Projects.RequestAction;

namespace TorteDex.SensorExplorer.Views.Projects
{
  /// <summary>
  /// The kinds of request sent through RequestAction; the argument that comes with each depends on
  /// the kind, such as a sensor, a data set or a stream list.
  /// </summary>
  public enum RequestAction
  {
    LocationView, PlaybackLocationView, PlaybackLocationViewForSamsung, InsDevelopmentGraphs, PlaceSensorAsObjectInNewMap,
    PlaceSensorAsCameraInNewPanoramicView, Perform3dMagnetometerHardIronCorrection, Perform3dMagnetometerHardIronCorrectionNew,
    Perform2dMagnetometerHardSoftIronCorrection, PerformHsi, WriteHsiCoefficientsToSensor
  }

  /// <summary>
  /// Pairs a request kind with an untyped argument, which the handler casts according to the kind.
  /// </summary>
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
    /// <summary>
    /// The order here sets the order of the root nodes. Each id is also the root's Tag, and with an
    /// s appended it is the root's caption.
    /// </summary>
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
        // Each listener captures its own root, so a change to one type's list rebuilds only that
        // root's children.
        _elementRepo.RegisterElementListChangedListener(id, (s, e) => RefreshNodes(root));
      }
      // Roots are tagged with their id string, so a string Tag marks a root and is reported as
      // null.
      AfterSelect += (s, e) => UserChangedSelectedDomainObject?.Invoke(this, new UserChangedSelectedDomainObjectEventArgs(e.Node.Tag is string ? null : e.Node.Tag));
      NodeMouseClick += (s, e) =>
      {
        if (e.Button != MouseButtons.Right) return;
        // The node is selected first, so AfterSelect reports it before the menu appears.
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
      // The event's current delegate is captured when the menu is built, and a new menu is built
      // on each right-click, so it uses the subscribers of that moment.
      Action<string, EventHandler> add = (text, handler) => menu.Items.Add(text, null, (s, e) => handler?.Invoke(this, e));
      Action<string, Act, object> request = (text, type, args) => add(text, (s, e) => RequestAction?.Invoke(this, new RequestActionEventArgs(type, args)));
      // Root nodes carry their type id string, so they are matched first and get creation
      // commands; element nodes are then matched by type.
      if (Common.SensorTypeId.Equals(element))
      {
        add("Add Sensor", RequestAddSensor);
        add("New Derived Data Stream", RequestNewDerivedDataStream);
      }
      else if (Common.DataSetTypeId.Equals(element)) add("Import Data Log", RequestImportDataLog);
      else if (Common.GraphTypeId.Equals(element)) add("Add Graph", RequestAddGraph);
      else if (Common.MapTypeId.Equals(element)) add("New Map", RequestNewMap);
      else if (element is Sensor sensor)
      {
        // The first device package that can handle the sensor supplies the command list; First
        // throws if there is none.
        var package = _elementRepo.RetrieveElementList(Common.DevicePackageTypeId).Cast<ISensorPackageV1>().First(p => p.CanHandleThisSensor(sensor));
        foreach (var command in package.GetCommonCommandsForDevice(sensor))
          add(command.Key, (s, e) => RequestPerformSensorCommand?.Invoke(this, new DoubleValueEventArgs<Sensor, EventHandler>(sensor, command.Value)));
        add("Disconnect", (s, e) => RequestDisconnectSensor?.Invoke(this, new SingleValueEventArgs<Sensor>(sensor)));
        // One entry per rate; for example, the 10 Hz entry raises RequestNewPollingAgent with the
        // sensor and 10.
        foreach (var rate in new[] { 1, 10, 50 })
          add("New Polling Agent (" + rate + " Hz)", (s, e) => RequestNewPollingAgent?.Invoke(this, new DoubleValueEventArgs<Sensor, int>(sensor, rate)));
        add("Place As Camera In New Map", (s, e) => RequestPlaceAsCameraInNewMap?.Invoke(this, new SingleValueEventArgs<Sensor>(sensor)));
        request("Place Sensor As Object In New Map", Act.PlaceSensorAsObjectInNewMap, sensor);
        request("Place Sensor As Camera In New Panoramic View", Act.PlaceSensorAsCameraInNewPanoramicView, sensor);
        request("Perform HSI", Act.PerformHsi, sensor);
        request("Perform 3D HSI (New)", Act.Perform3dMagnetometerHardIronCorrectionNew, sensor);
        request("Perform 2D HSI", Act.Perform2dMagnetometerHardSoftIronCorrection, sensor);
        request("Write HSI Coefficients", Act.WriteHsiCoefficientsToSensor, sensor);
      }
      else if (element is IDataSet dataSet)
      {
        var args = new SingleValueEventArgs<IDataSet>(dataSet);
        add("Playback", (s, e) => RequestPlaybackDataSet?.Invoke(this, args));
        add("Export", (s, e) => RequestExportDataSet?.Invoke(this, args));
        add("Delete", (s, e) => RequestDeleteDataSet?.Invoke(this, args));
        // This entry passes the data set's stream list rather than the data set itself.
        request("INS Development Graphs", Act.InsDevelopmentGraphs, dataSet.DataStreams);
        request("View Path On Earth", Act.LocationView, dataSet);
        request("Playback Path On Earth", Act.PlaybackLocationView, dataSet);
        request("Playback Path For Samsung", Act.PlaybackLocationViewForSamsung, dataSet);
      }
      else if (element is Graph graph) add("Remove Graph", (s, e) => RequestRemoveGraph?.Invoke(this, new SingleValueEventArgs<Graph>(graph)));
      return menu;
    }

    /// <summary>
    /// Returns the name of a sensor, a data set or a graph; any other element is cast to Map.
    /// </summary>
    public static string NameOf(object element) => element is Sensor s ? s.Name : element is IDataSet d ? d.Name : element is Graph g ? g.Name : ((Map)element).Name;

    private void RefreshNodes(TreeNode root)
    {
      // Rebuilds the root's children from scratch in the repository's order, then expands the
      // root.
      root.Nodes.Clear();
      foreach (var element in _elementRepo.RetrieveElementList((string)root.Tag))
        root.Nodes.Add(new TreeNode(NameOf(element)) { Tag = element });
      root.Expand();
    }
  }
}
