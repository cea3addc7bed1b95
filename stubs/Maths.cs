// Stand-in for the TorteDex.Maths library (outside code): the vector, attitude and location types the program uses.

namespace TorteDex.Maths.LinearAlgebra
{
  [Serializable]
  public class Vector
  {
    public readonly double[] Components;

    public Vector(params double[] components) => Components = components;

    public double Magnitude => Math.Sqrt(Components.Sum(c => c * c));
  }

  [Serializable]
  public class Vector3 : Vector
  {
    public Vector3(double x, double y, double z) : base(x, y, z) { }

    public double X => Components[0];
    public double Y => Components[1];
    public double Z => Components[2];
  }
}

namespace TorteDex.Maths.Kinematics
{
  [Serializable]
  public class YawPitchRoll
  {
    public YawPitchRoll(double yawInDegs, double pitchInDegs, double rollInDegs)
    {
      YawInDegs = yawInDegs;
      PitchInDegs = pitchInDegs;
      RollInDegs = rollInDegs;
    }

    public double YawInDegs { get; }
    public double PitchInDegs { get; }
    public double RollInDegs { get; }

    public Vector3 ToVector3InDegs() => new Vector3(YawInDegs, PitchInDegs, RollInDegs);
  }

  [Serializable]
  public class Attitude
  {
    public Attitude(YawPitchRoll ypr) => AsYpr = ypr;

    public YawPitchRoll AsYpr { get; }
  }
}

namespace TorteDex.Maths.Navigation
{
  [Serializable]
  public class Location
  {
    public Location(double latitudeInDegs, double longitudeInDegs, double altitudeInMeters) => Lla = new Vector3(latitudeInDegs, longitudeInDegs, altitudeInMeters);

    public Vector3 Lla { get; }
  }
}
