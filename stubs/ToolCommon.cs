// Stand-in for the host's LANNOLOR.Amelia.Tools.ToolCommon assembly: the tools' parameter base,
// the comparison and geometry helpers, and the tool management enums.
using System;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;

namespace LANNOLOR.Amelia.Tools.ToolCommon
{
  public class Parameters
  {
  }

  public static class ToolUtil
  {
    public static string GetLayerTableName(Layers layer)
    {
      switch (layer)
      {
        case Layers.msm_Node:
          return "msm_Node";
        case Layers.msm_Link:
          return "msm_Link";
        case Layers.PumpLayer:
          return "msm_Pump";
        case Layers.OrificeLayer:
          return "msm_Orifice";
        case Layers.WeirLayer:
          return "msm_Weir";
        case Layers.ValveLayer:
          return "msm_Valve";
        default:
          throw new ArgumentOutOfRangeException("layer");
      }
    }

    public static bool IsDefined(double? value)
    {
      return value.HasValue && !double.IsNaN(value.Value);
    }

    /// <summary>
    /// the angle at vertex between the directions to a and b, in degrees 0..180
    /// </summary>
    public static double computeAngle(Point2D vertex, Point2D a, Point2D b)
    {
      double ax = a.X - vertex.X, ay = a.Y - vertex.Y;
      double bx = b.X - vertex.X, by = b.Y - vertex.Y;
      return Math.Abs(Math.Atan2(ax * by - ay * bx, ax * bx + ay * by)) * 180.0 / Math.PI;
    }

    /// <summary>
    /// relative difference |a-b| / smaller within dif; null values are not similar
    /// </summary>
    public static bool compareFloatObject(object value1, object value2, float dif)
    {
      if (value1 == null || value2 == null || value1 == DBNull.Value || value2 == DBNull.Value)
        return false;
      return compareFloatValue(Convert.ToDouble(value1), Convert.ToDouble(value2), dif);
    }

    /// <summary>
    /// relative difference |a-b| / smaller within dif, to a thousandth
    /// </summary>
    public static bool compareFloatValue(double value1, double value2, float dif)
    {
      if (double.IsNaN(value1) || double.IsNaN(value2))
        return false;
      if (value1 == 0 && value2 == 0)
        return true;
      double smaller = value1 < value2 ? value1 : value2;
      double dv = Math.Abs((value1 - value2) / smaller);
      return Math.Truncate(dif * 1000.0) >= Math.Truncate(dv * 1000.0);
    }

    /// <summary>
    /// absolute difference |a-b| within dif
    /// </summary>
    public static bool compareFloatValues(double value1, double value2, float dif)
    {
      return Math.Abs(value1 - value2) <= dif;
    }

    /// <summary>
    /// absolute difference |a-b| within dif
    /// </summary>
    public static bool compareFloatSubDif(double value1, double value2, float dif)
    {
      return compareFloatValues(value1, value2, dif);
    }
  }
}

namespace LANNOLOR.Amelia.Tools.ToolCommon.ToolManagement
{
  public enum MergeMethodEnum
  {
    ModifyLinkBySize = 1,
    ModifyLinkByModel = 2,
    MergeLinksByReducingNodeNumber = 3
  }

  public enum TransferNnodeFirstOption
  {
    TransferUpstream = 1,
    TransferDownstream = 2,
    TransferToTheNearestDistance = 3,
    TransferToTheLeastNodeSide = 4
  }
}
