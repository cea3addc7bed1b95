/*
 * Passes "Theme" to an enum options page and exposes that page's Selected value, read and write,
 * as SelectedTheme.
 */
using TorteDex.SensorExplorer.Model.Windowing;
using TorteDex.SensorExplorer.Views.ProgramOptions;

namespace TorteDex.SensorExplorer.Views.Windowing
{
  public interface IWindowingOptionsView
  {
    Theme SelectedTheme { get; set; }
  }

  public class WindowingOptionsView : EnumOptionsPage<Theme>, IWindowingOptionsView
  {
    public WindowingOptionsView() : base("Theme") { }

    public Theme SelectedTheme
    {
      get { return Selected; }
      set { Selected = value; }
    }
  }
}
