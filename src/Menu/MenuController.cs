/*
 * Connects the main menu to the program's systems in both directions. Menu commands are forwarded
 * to the program, project system or graphics system. Change events from the graphics system and
 * the element repository push state back into the menu: the selected 3D display object and
 * projection, and whether disconnecting is offered. The constructor subscribes to everything first
 * and then calls RefreshAll, so the menu starts in step with current state instead of waiting for
 * the first change.
 */
using System;
using System.ComponentModel;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Model.Graphics;
using TorteDex.SensorExplorer.Model.Projects;
using TorteDex.SensorExplorer.Model.ProgramSystem;
using TorteDex.SensorExplorer.Model.Systems;
using TorteDex.SensorExplorer.Views.Menu;

namespace TorteDex.SensorExplorer.Controllers.Menu
{
  public class MenuController
  {
    private readonly IMenu _menu;
    private readonly IProjectSystem _projectSystem;
    private readonly ISaveOpen _saveOpenSystem;
    private readonly IProgram _program;
    private readonly ISensorSystem _sensorSystem;
    private readonly IDataLogger _dataLogger;
    private readonly IGraphicsSystem _graphicsSystem;
    private readonly IElementRepository _elementRepo;

    public MenuController(IMenu menu,
      IProjectSystem projectSystem,
      ISaveOpen saveOpenSystem,
      IProgram program,
      ISensorSystem sensorSystem,
      IDataLogger dataLogger,
      IGraphicsSystem graphicsSystem,
      IElementRepository elementRepo)
    {
      _menu = menu;
      _projectSystem = projectSystem;
      _saveOpenSystem = saveOpenSystem;
      _program = program;
      _sensorSystem = sensorSystem;
      _dataLogger = dataLogger;
      _graphicsSystem = graphicsSystem;
      _elementRepo = elementRepo;

      _menu.ConnectToSensor += MenuConnectToSensor;
      _menu.DisconnectFromSensor += MenuDisconnectFromSensor;
      _menu.SaveProject += MenuSaveProject;
      _menu.SaveProjectAs += MenuSaveProjectAs;
      _menu.SaveLoggedData += MenuSaveLoggedData;
      _menu.Exit += MenuExit;
      _menu.About += MenuAbout;
      _menu.HelpContents += MenuHelpContents;
      _menu.Website += MenuWebsite;
      _menu.OpenProject += MenuOpenProject;
      _menu.NewProject += MenuNewProject;
      _menu.Options += MenuOptions;
      _menu.ChangeDisplayedObject += MenuChangeDisplayedObject;
      _menu.ChangeProjection += MenuChangeProjection;

      _projectSystem.PropertyChanged += ProjectSystemPropertyChanged;
      _elementRepo.PrimarySelectedElementChanged += ElementRepoPrimarySelectedElementChanged;
      _dataLogger.PropertyChanged += DataLoggerPropertyChanged;
      _graphicsSystem.PropertyChanged += GraphicsSystemPropertyChanged;

      // This initial sync sets the menu from current state; without it the menu would keep its own
      // values until each system raised a change.
      RefreshAll();
    }

    private void ElementRepoPrimarySelectedElementChanged (object sender, SingleValueEventArgs<object> e)
    {
      // Re-evaluated on every selection change, so selecting a non-sensor element disables the
      // disconnect item.
      RefreshMenuIfAbleToDisconnectFromSensor ();
    }

    private void MenuChangeProjection (object sender, RequestChangeProjectionEventArgs e)
    {
      // The menu's own selection is not set here. Updating it is left to
      // GraphicsSystemPropertyChanged when the graphics system reports the change.
      _graphicsSystem.ThreeDViewProjection = e.Projection;
    }

    private void MenuChangeDisplayedObject (object sender, RequestChangeDisplayedObjectEventArgs e)
    {
      _graphicsSystem.ThreeDViewDisplayedObject = e.RequestObject;
    }

    private void GraphicsSystemPropertyChanged (object sender, PropertyChangedEventArgs e)
    {
      // Property names are compared as strings, so they must match the names the graphics system
      // raises. Any other property is ignored.
      switch(e.PropertyName)
      {
      case ("ThreeDViewDisplayedObject"):
        SyncSelected3dObjectDisplayed();
        break;
      case ("ThreeDViewProjection"):
        SyncSelected3dProjection();
        break;
      default:
        break;
      }
    }

    private void MenuOptions (object sender, EventArgs e)
    {
      _program.DisplayProgramOptions ();
    }

    private void MenuNewProject (object sender, EventArgs e)
    {
      _program.AttemptNewProject ();
    }

    private void MenuOpenProject (object sender, EventArgs e)
    {
      _program.AttemptOpeningProject ();
    }

    private void MenuSaveProjectAs (object sender, EventArgs e)
    {
      _projectSystem.AttemptSavingProjectAs ();
    }

    private void MenuWebsite (object sender, EventArgs e)
    {
      Program.Open ("http://www.tortedex.com/");
    }

    private void MenuHelpContents (object sender, EventArgs e)
    {
      _program.ShowHelpContents ();
    }

    private void DataLoggerPropertyChanged (object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "IsRecording":
          SyncMenuCanSaveLoggedData ();
          break;
        default:
          break;
      }
    }

    private void MenuAbout (object sender, EventArgs e)
    {
      _program.DisplayAboutBox();
    }

    private void MenuSaveLoggedData (object sender, EventArgs e)
    {
      throw new NotImplementedException();
    }

    private void MenuExit (object sender, EventArgs e)
    {
      _program.AttemptExit();
    }

    private void MenuSaveProject (object sender, EventArgs e)
    {
      _projectSystem.AttemptSavingProject ();
    }

    private void MenuDisconnectFromSensor (object sender, EventArgs e)
    {
      // If the primary selected element is not a Sensor, the as cast yields null and the program
      // receives null. RefreshMenuIfAbleToDisconnectFromSensor enables this item only while a
      // sensor is selected.
      _program.DisconnectSensorFromSystem(_elementRepo.PrimarySelectedElement as Sensor);
    }

    private void MenuConnectToSensor (object sender, EventArgs e)
    {
      _program.AttemptConnectionToNewSensor();
    }

    private void ProjectSystemPropertyChanged (object sender, PropertyChangedEventArgs e)
    {
      // Only a change to SaveFileLocation triggers the save-project refresh.
      switch (e.PropertyName)
      {
        case "SaveFileLocation":
          RefreshMenuIsSaveProjectEnabled ();
          break;
        default:
          break;
      }
    }

    private void RefreshAll()
    {
      // Each refresh or sync reads its own piece of current state and writes one menu property, so
      // the order of these calls does not matter.
      RefreshMenuIsSaveProjectEnabled ();
      RefreshMenuIfAbleToDisconnectFromSensor ();
      SyncMenuCanSaveLoggedData ();
      SyncSelected3dObjectDisplayed ();
      SyncSelected3dProjection ();
    }

    private void SyncSelected3dObjectDisplayed()
    {
      // Copies the graphics system's value into the menu; the opposite direction goes through
      // MenuChangeDisplayedObject.
      _menu.SelectedDisplayObject = _graphicsSystem.ThreeDViewDisplayedObject;
    }

    private void SyncSelected3dProjection()
    {
      _menu.SelectedProjection = _graphicsSystem.ThreeDViewProjection;
    }

    private void RefreshMenuIsSaveProjectEnabled()
    {
    }
    
    private void RefreshMenuIfAbleToDisconnectFromSensor()
    {
      // This uses an is test, so a null selection or a non-sensor element disables the item.
      _menu.CanDisconnectFromSelectedSensor = _elementRepo.PrimarySelectedElement is Sensor;
    }

    private void SyncMenuCanSaveLoggedData()
    {
    }
  }
}
