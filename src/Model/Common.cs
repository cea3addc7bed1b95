/*
 * Holds the model's shared pieces: type ids that key element lists, generic event-argument
 * wrappers, a process-wide service registry keyed by type, and a repository that keeps an
 * observable list per type id and tracks one primary selected element. The repository creates a
 * list on its first request, so listeners can be registered before any element of that type
 * exists. Sensor is a plain model object in which only Name raises a change notification.
 */
using System.Collections.Specialized;

namespace TorteDex.SensorExplorer.Model
{
  public static class Common
  {
    public const string SensorTypeId = "Sensor";
    public const string DevicePackageTypeId = "DevicePackage";
    public const string DataSetTypeId = "DataSet";
    public const string GraphTypeId = "Graph";
    public const string MapTypeId = "Map";
  }

  public class SingleValueEventArgs<T> : EventArgs
  {
    public SingleValueEventArgs(T item) { Item = item; }
    public T Item { get; }
  }

  public class DoubleValueEventArgs<T1, T2> : EventArgs
  {
    public DoubleValueEventArgs(T1 item1, T2 item2) { Item1 = item1; Item2 = item2; }
    public T1 Item1 { get; }
    public T2 Item2 { get; }
  }

  public class SeServiceProvider
  {
    /// <summary>
    /// A single instance per process, created when the class is first used.
    /// </summary>
    private static readonly SeServiceProvider Instance = new SeServiceProvider();
    private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

    public static SeServiceProvider GetInstance() { return Instance; }

    /// <summary>
    /// Stored under the static type argument, not the runtime type, so a service registered as its
    /// concrete class cannot be retrieved by an interface it implements; registering the same type
    /// again replaces the earlier service.
    /// </summary>
    public void RegisterService<T>(T service) { _services[typeof(T)] = service; }

    /// <summary>
    /// Throws KeyNotFoundException when nothing is registered for T.
    /// </summary>
    public T RetrieveService<T>() { return (T)_services[typeof(T)]; }
  }

  public interface IElementRepository
  {
    ObservableCollection<object> RetrieveElementList(string elementTypeId);
    void RegisterElementListChangedListener(string elementTypeId, NotifyCollectionChangedEventHandler listener);
    void UnregisterElementListChangedListener(NotifyCollectionChangedEventHandler listener);
    object PrimarySelectedElement { get; }
    event EventHandler<SingleValueEventArgs<object>> PrimarySelectedElementChanged;
    void RequestChangePrimarySelectedElement(object element);
    void AddElement(string elementTypeId, object element);
    void RemoveElement(string elementTypeId, object element);
  }

  public class ElementRepository : IElementRepository
  {
    private readonly Dictionary<string, ObservableCollection<object>> _lists = new Dictionary<string, ObservableCollection<object>>();

    public object PrimarySelectedElement { get; private set; }
    public event EventHandler<SingleValueEventArgs<object>> PrimarySelectedElementChanged;

    public ObservableCollection<object> RetrieveElementList(string elementTypeId)
    {
      ObservableCollection<object> list;
      // Creates and stores an empty list on first request, so later calls, adds and listeners for
      // that id all share one instance.
      if (!_lists.TryGetValue(elementTypeId, out list)) _lists[elementTypeId] = list = new ObservableCollection<object>();
      return list;
    }

    public void RegisterElementListChangedListener(string elementTypeId, NotifyCollectionChangedEventHandler listener) => RetrieveElementList(elementTypeId).CollectionChanged += listener;

    public void UnregisterElementListChangedListener(NotifyCollectionChangedEventHandler listener)
    {
      // Detaches the handler from every list that exists; removing a handler a list never had does
      // nothing for a .NET event.
      foreach (var list in _lists.Values) list.CollectionChanged -= listener;
    }

    public void RequestChangePrimarySelectedElement(object element)
    {
      // Reference comparison on object, so selecting the already selected element raises no event.
      if (element == PrimarySelectedElement) return;
      PrimarySelectedElement = element;
      PrimarySelectedElementChanged?.Invoke(this, new SingleValueEventArgs<object>(element));
    }

    public void AddElement(string elementTypeId, object element) => RetrieveElementList(elementTypeId).Add(element);

    public void RemoveElement(string elementTypeId, object element)
    {
      // Clears the selection before removing, so listeners never see a selected element that is no
      // longer in its list.
      if (element == PrimarySelectedElement) RequestChangePrimarySelectedElement(null);
      RetrieveElementList(elementTypeId).Remove(element);
    }
  }

  public class Sensor : INotifyPropertyChanged
  {
    private string _name;

    public Sensor(string name, string model, object lowLevelAccess, params DataStream[] dataStreams)
    {
      _name = name;
      Model = model;
      LowLevelAccess = lowLevelAccess;
      DataStreams = dataStreams.ToList();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        // Only Name notifies; Image can change without any event.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
      }
    }

    public string Model { get; }
    public Image Image { get; set; }
    public object LowLevelAccess { get; }
    public List<DataStream> DataStreams { get; }
  }
}
