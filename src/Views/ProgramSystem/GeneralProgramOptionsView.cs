
/*
 * An options page with one check box; its checked state is the DisplaySensorConnectOnStartup
 * setting, read and written directly through the property.
 */
namespace TorteDex.SensorExplorer.Views.ProgramSystem
{
  public interface IGeneralProgramOptionsView
  {
    bool DisplaySensorConnectOnStartup { get; set; }
  }

  public class GeneralProgramOptionsView : FlowLayoutPanel, IGeneralProgramOptionsView
  {
    public readonly CheckBox ConnectOnStartup = new CheckBox { Text = "Display sensor connect on startup", AutoSize = true };

    public GeneralProgramOptionsView()
    {
      // Fills whatever container holds it, such as a tab in the options dialog.
      Dock = DockStyle.Fill;
      Controls.Add(ConnectOnStartup);
    }

    public bool DisplaySensorConnectOnStartup
    {
      get { return ConnectOnStartup.Checked; }
      set { ConnectOnStartup.Checked = value; }
    }
  }
}
