/*
 * Builds the main menu and turns each item's click into one of the IMenu events. Plain items are
 * made by Add, which reads the event at click time, so handlers subscribed after construction are
 * still reached. The View menu lists every DisplayedObject and Projection value, and each item's
 * Tag holds its value. The two setters then check the item whose Tag equals the given value, and
 * CanDisconnectFromSelectedSensor enables or disables the Disconnect item.
 */
using TorteDex.SensorExplorer.Model.Graphics;

namespace TorteDex.SensorExplorer.Views.Menu
{
  /// <summary>
  /// Carries the projection chosen from the View menu.
  /// </summary>
  public class RequestChangeProjectionEventArgs : EventArgs
  {
    public RequestChangeProjectionEventArgs(Projection projection) { Projection = projection; }
    public Projection Projection { get; }
  }

  /// <summary>
  /// Carries the displayed object chosen from the View menu.
  /// </summary>
  public class RequestChangeDisplayedObjectEventArgs : EventArgs
  {
    public RequestChangeDisplayedObjectEventArgs(DisplayedObject requestObject) { RequestObject = requestObject; }
    public DisplayedObject RequestObject { get; }
  }

  public interface IMenu
  {
    event EventHandler ConnectToSensor, DisconnectFromSensor, SaveProject, SaveProjectAs, SaveLoggedData, Exit, About,
      HelpContents, Website, OpenProject, NewProject, Options;
    event EventHandler<RequestChangeDisplayedObjectEventArgs> ChangeDisplayedObject;
    event EventHandler<RequestChangeProjectionEventArgs> ChangeProjection;
    DisplayedObject SelectedDisplayObject { set; }
    Projection SelectedProjection { set; }
    bool CanDisconnectFromSelectedSensor { set; }
  }

  public class MenuView : MenuStrip, IMenu
  {
    /// <summary>
    /// Disconnect is assigned in the constructor from Add's result, so
    /// CanDisconnectFromSelectedSensor can enable or disable it.
    /// </summary>
    public readonly ToolStripMenuItem File = new ToolStripMenuItem("File"), Sensor = new ToolStripMenuItem("Sensor"),
      ViewMenu = new ToolStripMenuItem("View"), Tools = new ToolStripMenuItem("Tools"), Help = new ToolStripMenuItem("Help"),
      DisplayedObjects = new ToolStripMenuItem("Displayed Object"), Projections = new ToolStripMenuItem("Projection"), Disconnect;

    public MenuView()
    {
      Items.AddRange(new ToolStripItem[] { File, Sensor, ViewMenu, Tools, Help });
      Add(File, "New Project", () => NewProject);
      Add(File, "Open Project...", () => OpenProject);
      Add(File, "Save Project", () => SaveProject);
      Add(File, "Save Project As...", () => SaveProjectAs);
      Add(File, "Exit", () => Exit);
      Add(Sensor, "Connect...", () => ConnectToSensor);
      Disconnect = Add(Sensor, "Disconnect", () => DisconnectFromSensor);
      ViewMenu.DropDownItems.AddRange(new ToolStripItem[] { DisplayedObjects, Projections });
      foreach (DisplayedObject o in Enum.GetValues(typeof(DisplayedObject)))
      {
        var value = o;
        // The Tag holds the boxed enum value, which Check compares with Equals.
        DisplayedObjects.DropDownItems.Add(o.ToString(), null, (s, e) => { ChangeDisplayedObject?.Invoke(this, new RequestChangeDisplayedObjectEventArgs(value)); }).Tag = o;
      }
      foreach (Projection p in Enum.GetValues(typeof(Projection)))
      {
        var value = p;
        Projections.DropDownItems.Add(p.ToString(), null, (s, e) => { ChangeProjection?.Invoke(this, new RequestChangeProjectionEventArgs(value)); }).Tag = p;
      }
      Add(Tools, "Options...", () => Options);
      Add(Help, "Help Contents", () => HelpContents);
      Add(Help, "Website", () => Website);
      Add(Help, "About", () => About);
    }

    public event EventHandler ConnectToSensor, DisconnectFromSensor, SaveProject, SaveProjectAs, SaveLoggedData, Exit, About,
      HelpContents, Website, OpenProject, NewProject, Options;
    public event EventHandler<RequestChangeDisplayedObjectEventArgs> ChangeDisplayedObject;
    public event EventHandler<RequestChangeProjectionEventArgs> ChangeProjection;

    public DisplayedObject SelectedDisplayObject { set { Check(DisplayedObjects, value); } }
    public Projection SelectedProjection { set { Check(Projections, value); } }
    public bool CanDisconnectFromSelectedSensor { set { Disconnect.Enabled = value; } }

    /// <summary>
    /// Takes a getter rather than the event itself. A field-like event read in the constructor
    /// would capture the then-empty delegate, while reading it at click time reaches every current
    /// subscriber.
    /// </summary>
    private ToolStripMenuItem Add(ToolStripMenuItem parent, string text, Func<EventHandler> handler)
    {
      var item = new ToolStripMenuItem(text, null, (s, e) => { var h = handler(); h?.Invoke(this, e); });
      parent.DropDownItems.Add(item);
      return item;
    }

    private static void Check(ToolStripMenuItem parent, object value)
    {
      // Checks the item whose Tag equals the value and unchecks the rest; for example, choosing a
      // new projection clears the check on the previous one.
      foreach (ToolStripMenuItem item in parent.DropDownItems) item.Checked = item.Tag.Equals(value);
    }
  }
}
