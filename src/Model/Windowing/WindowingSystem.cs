
/*
 * Holds the current theme and raises ThemeChanged on every assignment, even when the value is
 * unchanged.
 */
namespace TorteDex.SensorExplorer.Model.Windowing
{
  public enum Theme { Light, Dark, Blue }

  public interface IWindowingSystem
  {
    Theme Theme { get; set; }
    event EventHandler ThemeChanged;
  }

  public class WindowingSystem : IWindowingSystem
  {
    private Theme _theme;

    /// <summary>
    /// The field is set directly, so the starting theme raises no event.
    /// </summary>
    public WindowingSystem(Theme theme) => _theme = theme;

    public event EventHandler ThemeChanged;

    public Theme Theme
    {
      get { return _theme; }
      set
      {
        _theme = value;
        ThemeChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
