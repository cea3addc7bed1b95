/*
 * Fills a label with the map's kind (panoramic or plain), what its main camera follows, and its
 * object names, and rebuilds that text whenever the main camera or the object collection changes.
 */
using TorteDex.SensorExplorer.Model.Mapping;

namespace TorteDex.SensorExplorer.Views.Mapping
{
  // The map renderer is not rebuilt: this stand-in window names the map's camera and objects.
  public class MapWindow : Form
  {
    public readonly Label Description = new Label { Dock = DockStyle.Fill };

    public MapWindow(Map map)
    {
      Text = map.Name + " (stand-in)";
      Controls.Add(Description);
      MethodInvoker describe = () => Description.Text = string.Format("{0}\r\nCamera: {1}\r\nObjects: {2}", map.IsPanoramic ? "Panoramic view" : "Map",
        map.MainCamera == null ? "free" : "follows " + map.MainCamera.LinkedSensor.Name, string.Join(", ", map.Objects.Select(o => o.Name)));
      map.MainCameraChanged += (s, e) => describe();
      map.Objects.CollectionChanged += (s, e) => describe();
      // Neither event fires at construction, so the text is filled once here.
      describe();
    }
  }
}
