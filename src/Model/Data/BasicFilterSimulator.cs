/*
 * Runs an attitude filter over a recorded data set on a background thread and returns the result
 * as a new data set with a single yaw-pitch-roll stream in degrees. The output set and the
 * progress are readable at once and fill in while the thread works. SimulationFinished is posted
 * through the caller's synchronization context when there is one, otherwise raised on the worker
 * thread.
 */
using System.Threading;

namespace TorteDex.SensorExplorer.Model.Data
{
  public interface IBasicFilterSimulator
  {
    double CurrentSimulationProgress { get; }
    IDataSet CurrentSimulationDataSet { get; }
    event EventHandler SimulationFinished;
    void StartSimulation(IDataSet inputDataSet, DataStream acceleration, DataStream magnetic, DataStream angularRate);
  }

  // Integrates the angular rate and pulls the result toward the attitude given by gravity and the magnetic field.
  public class BasicFilterSimulator : IBasicFilterSimulator
  {
    private const double CorrectionGain = 0.05;

    public double CurrentSimulationProgress { get; private set; }
    public IDataSet CurrentSimulationDataSet { get; private set; }
    public event EventHandler SimulationFinished;

    public void StartSimulation(IDataSet inputDataSet, DataStream acceleration, DataStream magnetic, DataStream angularRate)
    {
      // Captured on the calling thread so the finish event can be posted back to it, such as the
      // UI thread.
      var context = SynchronizationContext.Current;
      // Column of each chosen stream within the input set, in the order acceleration, magnetic,
      // angular rate; streams are matched by reference.
      var indices = new[] { acceleration, magnetic, angularRate }.Select(ds => Array.IndexOf(inputDataSet.DataStreams, ds)).ToArray();
      var output = new DataSet(inputDataSet.Name + " Filtered", new[] { new DataStream("Filtered Yaw Pitch Roll", typeof(YawPitchRoll)) });
      CurrentSimulationProgress = 0;
      // Set before the thread starts, so readers can see it while samples are still being added.
      CurrentSimulationDataSet = output;
      new Thread(() =>
      {
        // Only samples holding all three values are used, so progress counts kept samples rather
        // than all of them.
        var samples = inputDataSet.Samples.Where(s => indices.All(i => s.Values[i] != null)).ToList();
        double[] angles = null;
        var lastTime = 0.0;
        for (var n = 0; n < samples.Count; n++)
        {
          var v = indices.Select(i => ((Vector)samples[n].Values[i]).Components).ToArray();
          var measured = MeasuredAngles(v[0], v[1]);
          // The first kept sample seeds the state from the measured attitude; each later one
          // integrates from the previous state over the time since the previous kept sample.
          if (angles == null) angles = measured;
          else angles = Step(angles, v[2], samples[n].TimeInSeconds - lastTime, measured);
          lastTime = samples[n].TimeInSeconds;
          // Radians to degrees for each angle, so pi/2 becomes 90.
          output.AddSample(lastTime, new object[] { new YawPitchRoll(angles[0] * 180 / Math.PI, angles[1] * 180 / Math.PI, angles[2] * 180 / Math.PI) });
          // Percent of kept samples done: with 200 samples, the 50th gives 25.
          CurrentSimulationProgress = 100.0 * (n + 1) / samples.Count;
        }
        // Set explicitly so a run with no kept samples still ends at 100.
        CurrentSimulationProgress = 100;
        if (context != null) context.Post(_ => Finished(), null);
        else Finished();
      }) { IsBackground = true }.Start();
    }

    private void Finished() => SimulationFinished?.Invoke(this, EventArgs.Empty);

    // Yaw, pitch and roll in radians from the acceleration (gravity) and the tilt-compensated magnetic field.
    private static double[] MeasuredAngles(double[] a, double[] m)
    {
      // Roll from the Y and Z acceleration, pitch from X against the magnitude in the Y-Z plane: a
      // = (0, 0, -9.81) gives roll 0 and pitch 0.
      var roll = Math.Atan2(-a[1], -a[2]);
      var pitch = Math.Atan2(a[0], Math.Sqrt(a[1] * a[1] + a[2] * a[2]));
      double cr = Math.Cos(roll), sr = Math.Sin(roll), cp = Math.Cos(pitch), sp = Math.Sin(pitch);
      // The magnetic vector is rotated back by roll and pitch before the heading is taken, so
      // tilting alone does not change yaw.
      var yaw = Math.Atan2(-(m[1] * cr - m[2] * sr), m[0] * cp + m[1] * sp * sr + m[2] * sp * cr);
      return new[] { yaw, pitch, roll };
    }

    private static double[] Step(double[] angles, double[] w, double dt, double[] measured)
    {
      double sr = Math.Sin(angles[2]), cr = Math.Cos(angles[2]), cp = Math.Cos(angles[1]), tp = Math.Tan(angles[1]);
      // Turns body rates w into yaw, pitch and roll rates; the division by cos(pitch) and the
      // tan(pitch) term grow without bound as pitch nears plus or minus 90 degrees.
      var rates = new[] { (w[1] * sr + w[2] * cr) / cp, w[1] * cr - w[2] * sr, w[0] + (w[1] * sr + w[2] * cr) * tp };
      var result = new double[3];
      for (var i = 0; i < 3; i++)
      {
        var predicted = angles[i] + rates[i] * dt;
        // Each angle advances by rate times dt, then moves 5 percent of the wrapped gap toward the
        // measured angle: predicted 0.10 and measured 0.30 give 0.10 + 0.05 * 0.20 = 0.11.
        // Wrapping the gap turns 3.1 against -3.1 into a short step across plus or minus pi.
        result[i] = Wrap(predicted + CorrectionGain * Wrap(measured[i] - predicted));
      }
      return result;
    }

    /// <summary>
    /// Maps any angle into (-pi, pi]: 3pi/2 becomes -pi/2.
    /// </summary>
    private static double Wrap(double radians) => Math.Atan2(Math.Sin(radians), Math.Cos(radians));
  }
}
