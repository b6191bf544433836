// Stand-in for the host's LANNOLOR.Amelia.SharedComponents assembly: points, WKB geometry helpers
// (over NetTopologySuite) and the constants of the model's layers and columns.
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace LANNOLOR.Amelia.SharedComponents
{
  public class Point2D
  {
    public Point2D(double x, double y)
    {
      X = x;
      Y = y;
    }

    public double X { get; }
    public double Y { get; }
  }

  public static class GeoAPIHelper
  {
    public static List<Point2D> GetLinePointsFromWKB(byte[] wkb)
    {
      return GetPoints(new WKBReader().Read(wkb));
    }

    public static double GetLengthFromWKB(byte[] wkb)
    {
      return new WKBReader().Read(wkb).Length;
    }

    public static double GetGeomLengthFromPoints(List<Point2D> points)
    {
      double length = 0.0d;
      for (int i = 1; i < points.Count; i++)
      {
        length += new Coordinate(points[i - 1].X, points[i - 1].Y).Distance(new Coordinate(points[i].X, points[i].Y));
      }
      return length;
    }

    public static List<Point2D> GetPoints(Geometry geometry)
    {
      var points = new List<Point2D>();
      foreach (var c in geometry.Coordinates)
      {
        points.Add(new Point2D(c.X, c.Y));
      }
      return points;
    }
  }
}

namespace LANNOLOR.Amelia.SharedComponents.Constants
{
  /// <summary>
  /// Layers of the model; the names of one table share one value.
  /// </summary>
  public enum Layers
  {
    msm_Node = 1,
    Nodes = msm_Node,
    NODE = msm_Node,
    ManholeLayer = msm_Node,
    OutletLayer = msm_Node,
    msm_Link = 2,
    Links = msm_Link,
    LINK = msm_Link,
    ConduitLayer = msm_Link,
    ChannelLayer = msm_Link,
    PumpLayer = 3,
    OrificeLayer = 4,
    WeirLayer = 5,
    ValveLayer = 6
  }

  /// <summary>
  /// Column names of the model's tables.
  /// </summary>
  public static class ColumnTypes
  {
    public const string _FromNodeID = "FromNodeID";
    public const string _ToNodeID = "ToNodeID";
    public const string TypeNo = "TypeNo";
    public const string Length = "Length";
    public const string Diameter = "Diameter";
    public const string Height = "Height";
    public const string CrsID = "CrsID";
    public const string UpLevel = "UpLevel";
    public const string MaterialID = "MaterialID";
    public const string Manning = "Manning";
    public const string FricTypeNo = "FricTypeNo";
    public const string FricNo = "FricNo";
  }

  public enum NetworkType
  {
    MIKE11 = 1,
    MIKE11SWMM = 2
  }
}
