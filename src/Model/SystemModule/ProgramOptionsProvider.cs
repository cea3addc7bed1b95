
/*
 * Pairs an options page control with the action that writes the page's choices back to the
 * program.
 */
namespace TorteDex.SensorExplorer.Model.SystemModule
{
  public class ProgramOptionsItem
  {
    public ProgramOptionsItem(string name, Control page)
    {
      Name = name;
      Page = page;
    }

    public string Name { get; }
    public Control Page { get; }
  }

  public interface IProgramOptionsProvider
  {
    ProgramOptionsItem GetProgramOptions();
    void UpdateProgramOptions(ProgramOptionsItem item);
  }

  // Makes an options page with its controller; the controller's Sync method is the action it hands back.
  public class ProgramOptionsProvider : IProgramOptionsProvider
  {
    private readonly string _name;
    private readonly Func<Tuple<Control, Action>> _createPage;
    private Action _sync;

    public ProgramOptionsProvider(string name, Func<Tuple<Control, Action>> createPage)
    {
      _name = name;
      _createPage = createPage;
    }

    public ProgramOptionsItem GetProgramOptions()
    {
      var page = _createPage();
      // Each call builds a new page and replaces the kept action. UpdateProgramOptions therefore
      // runs the action of the latest page, and it throws if no page has been built yet.
      _sync = page.Item2;
      return new ProgramOptionsItem(_name, page.Item1);
    }

    public void UpdateProgramOptions(ProgramOptionsItem item) => _sync();
  }
}
