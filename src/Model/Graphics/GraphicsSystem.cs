
/*
 * Holds the 3D view settings, the object shown and the projection, and raises PropertyChanged with
 * the property's name on every assignment, even when the value does not change. The main window
 * listens to this event to refresh its 3D view label.
 */
namespace TorteDex.SensorExplorer.Model.Graphics
{
  public enum DisplayedObject { Vn100Board, Axes }

  public enum Projection { Perspective, Orthographic }

  public interface IGraphicsSystem : INotifyPropertyChanged
  {
    DisplayedObject ThreeDViewDisplayedObject { get; set; }
    Projection ThreeDViewProjection { get; set; }
  }

  public class GraphicsSystem : IGraphicsSystem
  {
    private DisplayedObject _displayedObject;
    private Projection _projection;

    public event PropertyChangedEventHandler PropertyChanged;

    public DisplayedObject ThreeDViewDisplayedObject
    {
      get { return _displayedObject; }
      set { _displayedObject = value; Changed("ThreeDViewDisplayedObject"); }
    }

    public Projection ThreeDViewProjection
    {
      get { return _projection; }
      set { _projection = value; Changed("ThreeDViewProjection"); }
    }

    private void Changed(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
