/*
 * Binds one data stream to a vector view. The constructor chooses the view's component count and
 * labels from the stream's value type, sets three-decimal formatting, and registers a listener
 * with the data system taken from the service provider. Each new value is converted to a vector of
 * doubles through the same kind of type dispatch, with yaw/pitch/roll and attitude values shown in
 * degrees.
 */
using System;
using TorteDex.Maths.LinearAlgebra;
using TorteDex.SensorExplorer.Model;
using TorteDex.SensorExplorer.Model.Data;
using TorteDex.SensorExplorer.Views.Data.Raw;
using TorteDex.Maths.Kinematics;
using TorteDex.Maths.Navigation;

namespace TorteDex.SensorExplorer.Controllers.Data
{
  public class DataStreamVectorViewController
  {
    private readonly DataStream _dataStream;
    private readonly IVectorView _vectorView;
    private readonly IDataSystem _dataSystem;

    public DataStreamVectorViewController (DataStream dataStream, IVectorView vectorView)
    {
      _dataStream = dataStream;
      _vectorView = vectorView;

      if(dataStream.Type == typeof(YawPitchRoll))
      {
        vectorView.InitializeView(3, "Yaw", "Pitch", "Roll");
      }
      else if(dataStream.Type == typeof(Vector3))
      {
        vectorView.InitializeView(3, "X", "Y", "Z");
      }
      else if(dataStream.Type == typeof(Attitude))
      {
        vectorView.InitializeView(3, "Yaw", "Pitch", "Roll");
      }
      else if(dataStream.Type == typeof(Location))
      {
        vectorView.InitializeView(3, "Latitude", "Longitude", "Altitude");
      }
      else if(dataStream.Type == typeof(double))
      {
        vectorView.InitializeView(1, dataStream.Name);
      }
      else
      {
        // Any other stream type makes construction fail before the listener is registered, so such
        // a stream never reaches the view.
        throw new NotSupportedException();
      }

      vectorView.DoubleToStringConversion = "0.000";
            
      _dataSystem = SeServiceProvider.GetInstance().RetrieveService<IDataSystem>();
      _dataSystem.AddDataStreamListener(DataStreamListener, null, new DataStream[] { dataStream });
    }

    private void DataStreamListener(object listenId, object[] newValues)
    {
      // Only the first value is read, because the listener was registered for exactly one stream.
      var v = newValues[0];
      
      // A null value leaves the view showing its previous values.
      if(v == null) { return; }

      if(_dataStream.Type == typeof(YawPitchRoll))
      {
        var ypr = v as YawPitchRoll;
        _vectorView.Values = new Vector(ypr.YawInDegs, ypr.PitchInDegs, ypr.RollInDegs);
      }
      else if(_dataStream.Type == typeof(Attitude))
      {
        var att = v as Attitude;
        _vectorView.Values = att.AsYpr.ToVector3InDegs();
      }
      else if (_dataStream.Type == typeof(Location))
      {
        _vectorView.Values = (v as Location).Lla;
      }
      else if(_dataStream.Type == typeof(Vector) || _dataStream.Type == typeof(Vector3))
      {
        _vectorView.Values = v as Vector;
      }
      else if(_dataStream.Type == typeof(double))
      {
        // A double becomes a one-element vector, which matches the single labelled component set
        // up in the constructor.
        _vectorView.Values = new Vector((double)v);
      }
      else
      {
        throw new NotSupportedException();
      }      
    }
  }
}
