/*
 * Saves projects as a binary-serialized array of the repository's data sets and reopens them; a
 * new project clears data sets, graphs and maps. SaveFileLocation remembers the last file saved or
 * opened so that a plain save can reuse it. It is null for a project never saved.
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace TorteDex.SensorExplorer.Model.Projects
{
  public interface ISaveOpen
  {
    void AttemptSavingProject();
    void AttemptSavingProjectAs();
  }

  public interface IProjectSystem : ISaveOpen, INotifyPropertyChanged
  {
    string SaveFileLocation { get; }
    void NewProject();
    void OpenProject(string path);
  }

  public class ProjectSystem : IProjectSystem
  {
    public const string FileFilter = "Sensor Explorer projects (*.sep)|*.sep";
    private readonly IElementRepository _elementRepo;
    private readonly IDataSystem _dataSystem;
    private readonly Func<string> _askForSaveLocation;
    private string _saveFileLocation;

    public ProjectSystem(IElementRepository elementRepo, IDataSystem dataSystem, Func<string> askForSaveLocation)
    {
      _elementRepo = elementRepo;
      _dataSystem = dataSystem;
      _askForSaveLocation = askForSaveLocation;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string SaveFileLocation
    {
      get { return _saveFileLocation; }
      private set
      {
        _saveFileLocation = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveFileLocation"));
      }
    }

    public void AttemptSavingProject()
    {
      // A project that was never saved or opened falls through to the save-as dialog.
      if (SaveFileLocation == null) AttemptSavingProjectAs();
      else Save(SaveFileLocation);
    }

    public void AttemptSavingProjectAs()
    {
      var path = _askForSaveLocation();
      // A null path, as from a cancelled dialog, saves nothing and keeps the old location.
      if (path != null) Save(path);
    }

    public void NewProject()
    {
      foreach (var id in new[] { Common.DataSetTypeId, Common.GraphTypeId, Common.MapTypeId })
        foreach (var element in _elementRepo.RetrieveElementList(id).ToList()) _elementRepo.RemoveElement(id, element);
      SaveFileLocation = null;
    }

    public void OpenProject(string path)
    {
      // Clearing first means the opened file's data sets replace the current ones rather than join
      // them. Graphs and maps are not part of the file.
      NewProject();
      using (var stream = File.OpenRead(path))
        foreach (var dataSet in (DataSet[])new BinaryFormatter().Deserialize(stream)) _dataSystem.LoadDataSet(dataSet);
      SaveFileLocation = path;
    }

    private void Save(string path)
    {
      using (var stream = File.Create(path))
        new BinaryFormatter().Serialize(stream, _elementRepo.RetrieveElementList(Common.DataSetTypeId).OfType<DataSet>().ToArray());
      SaveFileLocation = path;
    }
  }
}
