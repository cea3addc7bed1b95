
/*
 * Creates named maps, registers each under the map type in the element repository, and hands back
 * cameras tied to sensors. Plain maps and panoramic views draw their numbers from one shared
 * counter, and a map announces each camera assignment through MainCameraChanged.
 */
namespace TorteDex.SensorExplorer.Model.Mapping
{
  public class Camera
  {
    public Camera(Sensor linkedSensor) => LinkedSensor = linkedSensor;

    public Sensor LinkedSensor { get; }
  }

  public class Map
  {
    private Camera _mainCamera;

    public Map(string name, bool isPanoramic)
    {
      Name = name;
      IsPanoramic = isPanoramic;
      Objects = new ObservableCollection<Sensor>();
    }

    public event EventHandler MainCameraChanged;

    public string Name { get; }
    public bool IsPanoramic { get; }
    public ObservableCollection<Sensor> Objects { get; }

    /// <summary>
    /// Each assignment raises MainCameraChanged, even when the same camera or null is set again.
    /// </summary>
    public Camera MainCamera
    {
      get { return _mainCamera; }
      set
      {
        _mainCamera = value;
        MainCameraChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  public interface IMapSystem
  {
    Map CreateNewMap(bool isPanoramic = false);
    Map CreateNewMapAndWaitForLoad();
    Camera CreateCameraLinkedToSensor(Sensor sensor);
  }

  public class MapSystem : IMapSystem
  {
    private readonly IElementRepository _elementRepo;
    private int _mapCount;

    public MapSystem(IElementRepository elementRepo) => _elementRepo = elementRepo;

    public Map CreateNewMap(bool isPanoramic = false)
    {
      // The prefix changes but the counter is shared, so the names run Map 1, then Panoramic View
      // 2, then Map 3.
      var map = new Map((isPanoramic ? "Panoramic View " : "Map ") + ++_mapCount, isPanoramic);
      _elementRepo.AddElement(Common.MapTypeId, map);
      return map;
    }

    public Map CreateNewMapAndWaitForLoad() => CreateNewMap();

    public Camera CreateCameraLinkedToSensor(Sensor sensor) => new Camera(sensor);
  }
}
