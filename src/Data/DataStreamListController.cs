/*
 * Keeps an item list view mirrored to the data system's collection of data streams. The
 * constructor turns on drag and drop and subscribes to the view's events and the data streams
 * collection, then fills the list once. After that, adds, removes and resets on the data streams
 * collection are replayed onto the view's items. Each list item carries its data stream in Tag,
 * and removal uses Tag to find the item to drop.
 */
using System.Collections.Specialized;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Views.ItemList;
using System.Linq;
using System;
using System.Drawing;

namespace TorteDex.SensorExplorer.Controllers.Data
{
  public class DataStreamListController
  {
    private readonly IItemListView _dsListView;
    private readonly IDataSystem _dataSystem;
    private readonly Image _dsIcon;

    public DataStreamListController (IItemListView dataStreamListView, IDataSystem dataSystem, Image dataStreamIcon)
    {
      _dsListView = dataStreamListView;
      _dataSystem = dataSystem;
      _dsIcon = dataStreamIcon;
      _dsListView.CanDragDrop = true;

      _dsListView.RequestAddItem += DsListViewRequestAddItem;
      _dsListView.RequestRemoveItem += DsListViewRequestRemoveItem;
      _dsListView.SelectedItems.CollectionChanged += SelectedItemsCollectionChanged;
      _dataSystem.DataStreams.CollectionChanged += DataStreamsCollectionChanged;

      // The initial fill covers streams already present, because the collection event only reports
      // changes made after subscribing.
      UpdateListItems();
    }

    private void SelectedItemsCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
    {
      if(e.Action == NotifyCollectionChangedAction.Add) 
      {
        var itemListSelected = (ItemListItem)e.NewItems[0];
      }
    }

    private void DsListViewRequestRemoveItem (object sender, EventArgs e)
    {
    }

    private void DsListViewRequestAddItem (object sender, EventArgs e)
    {
    }

    private void DataStreamsCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
    {
      if(e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach(DataStream ds in e.NewItems)
        {
          AddDataStreamToItemList(ds);
        }
      }
      else if(e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (DataStream ds in e.OldItems)
        {
          // Items are matched by the stream held in Tag. First throws InvalidOperationException if
          // no item holds the stream. If two items hold it, only the first one is removed.
          _dsListView.ItemList.Remove(_dsListView.ItemList.Where(x => ds.Equals(x.Tag)).First());
        }
      }
      else if(e.Action == NotifyCollectionChangedAction.Reset)
      {
        // A reset carries no item lists, so the whole list is rebuilt from the current collection.
        UpdateListItems();
      }
    }

    private void UpdateListItems ()
    {
      // Clearing first keeps a rebuild triggered by a reset from leaving duplicate items.
      _dsListView.ItemList.Clear();
      
      foreach (var ds in _dataSystem.DataStreams)
      {
        AddDataStreamToItemList(ds);
      }
    }

    private void AddDataStreamToItemList(DataStream ds)
    {
      var ili = new ItemListItem();
      ili.Tag = ds;
      ili.DisplayImage = _dsIcon;
      ili.PreferredDragDropType = typeof(DataStream);
      // The syncer sets the item's name from the stream, and its instance is not kept.
      new DataStreamSyncer(ds, ili);
      _dsListView.ItemList.Add(ili);
    }
  }
}
