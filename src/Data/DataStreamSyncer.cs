/*
 * Copies a data stream's name onto a list item when constructed; nothing afterwards keeps the two
 * names in step.
 */
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Views.ItemList;
using TorteDex.SensorExplorer.Model.Data;

namespace TorteDex.SensorExplorer.Controllers.Data
{
  public class DataStreamSyncer
  {
    private readonly DataStream _ds;
    private readonly ItemListItem _ili;

    public DataStreamSyncer (DataStream dsToSync, ItemListItem itemListItem)
    {
      _ds = dsToSync;
      _ili = itemListItem;
      _ili.Name = _ds.Name;
    }
  }
}
