
/*
 * A details-style list that shows each log entry as a row of time, level, system and message, and
 * scrolls each new row into view.
 */
namespace TorteDex.SensorExplorer.Views.Logging
{
  public interface ILogView
  {
    void AppendLogDisplay(DateTime timestamp, LogLevel level, string associatedSystemName, string message);
  }

  public class LogView : ListView, ILogView
  {
    public LogView()
    {
      View = View.Details;
      FullRowSelect = true;
      Columns.Add("Time", 140);
      Columns.Add("Level", 60);
      Columns.Add("System", 90);
      Columns.Add("Message", 500);
    }

    public void AppendLogDisplay(DateTime timestamp, LogLevel level, string associatedSystemName, string message)
    {
      // The time uses a 24-hour clock to the second, so entries within the same second show the
      // same time.
      Items.Add(new ListViewItem(new[] { timestamp.ToString("yyyy-MM-dd HH:mm:ss"), level.ToString(), associatedSystemName, message })).EnsureVisible();
    }
  }
}
