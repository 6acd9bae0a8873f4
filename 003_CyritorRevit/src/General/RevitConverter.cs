using System.Numerics;
using Autodesk.Revit.DB;
using Cyritor.Shared;

namespace Cyritor.Revit.General;

/// <summary>
/// Converts between Revit's internal coordinates (feet) and viewpoint coordinates (metres, relative to
/// the project base point).
/// </summary>
public static class RevitConverter
{
  private const double MetersPerFoot = 0.3048;

  /// <summary>
  /// Moves the eye by the project base point: into Revit coordinates (toRevit) or out of them.
  /// </summary>
  public static ViewOrientation3D ConvertBasePoint(Document doc, XYZ eye, XYZ direction, XYZ up, bool toRevit = true)
  {
    XYZ basePoint = BasePoint.GetProjectBasePoint(doc).Position;
    return new ViewOrientation3D(toRevit ? eye.Add(basePoint) : eye.Subtract(basePoint), up, direction);
  }

  public static VectorD3 GetVectorD3(XYZ point)
  {
    return new VectorD3(ToMeters(point.X), ToMeters(point.Y), ToMeters(point.Z));
  }

  public static Vector3 GetVector(XYZ vector)
  {
    return new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
  }

  public static XYZ GetRevitXYZ(this VectorD3 point)
  {
    return new XYZ(point.X.ToFeet(), point.Y.ToFeet(), point.Z.ToFeet());
  }

  public static XYZ GetRevitXYZ(this Vector3 vector)
  {
    return new XYZ(vector.X, vector.Y, vector.Z);
  }

  public static double ToMeters(double feet)
  {
    return feet * MetersPerFoot;
  }

  public static double ToFeet(this double meters)
  {
    return meters / MetersPerFoot;
  }
}
