/*
 * Static helpers for pipe networks with no shared state. A ray-casting test decides whether a
 * point is inside a polygon, and the line test reuses it on each vertex. Link helpers compare the
 * node IDs at each end of two links to find the node they share. The angle helper decodes the WKB
 * geometry of both links and measures the angle at that shared node.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.Tools.ToolCommon;
 

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  internal class NetworkUtil
  {
    /// <summary>
    /// Counts how many polygon edges cross a horizontal ray running left from testPoint, and flips
    /// the result on each crossing. An empty polygon returns false. For the square
    /// (0,0),(2,0),(2,2),(0,2) and the point (1,1), only the left edge crosses the ray, at x=0, so
    /// the result is true.
    /// </summary>
    public static bool IsPointInPolygon(List<Point2D> polygon, Point2D testPoint)
    {
      bool result = false;
      // j starts at the last vertex so that the closing edge is tested too.
      int j = polygon.Count - 1;
      for (int i = 0; i < polygon.Count; i++)
      {
        // Using < on one side and >= on the other means a vertex lying on the ray is counted once,
        // and the two Y values always differ here, so the division is never by zero.
        if (polygon[i].Y < testPoint.Y && polygon[j].Y >= testPoint.Y || polygon[j].Y < testPoint.Y && polygon[i].Y >= testPoint.Y)
        {
          if (polygon[i].X + (testPoint.Y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) * (polygon[j].X - polygon[i].X) < testPoint.X)
          {
            result = !result;
          }
        }
        j = i;
      }
      return result;
    }

    

    /// <summary>
    /// Returns true if any vertex of the line is inside the polygon. A line that crosses the
    /// polygon with no vertex inside it returns false.
    /// </summary>
    public static bool IsLineInPolygon(List<Point2D> poly, List<Point2D> line)
    {
      foreach (Point2D p in line)
      {
        if (IsPointInPolygon(poly, p))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The four endpoint pairings are tested in order, and "" is returned when the links share no
    /// node.
    /// </summary>
    public static string GetConnectedNode(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe)
    {
      string connectedNode = "";
      if (firstPipe.FromNodeID == nextPipe.ToNodeID)
      {
        connectedNode = nextPipe.ToNodeID;
      }
      else if (firstPipe.ToNodeID == nextPipe.FromNodeID)
      {
        connectedNode = nextPipe.FromNodeID;
      }
      else if (firstPipe.FromNodeID == nextPipe.FromNodeID)
      {
        connectedNode = nextPipe.FromNodeID;
      }
      else if (firstPipe.ToNodeID == nextPipe.ToNodeID)
      {
        connectedNode = nextPipe.ToNodeID;
      }
      return connectedNode;
    }

    public static double computeAngle(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe)
    {
      double angle;
      List<Point2D> firstpipePts = GeoAPIHelper.GetLinePointsFromWKB(firstPipe.Geometry);
      List<Point2D> nextpipePts = GeoAPIHelper.GetLinePointsFromWKB(nextPipe.Geometry);
      if (firstPipe.ToNodeID == nextPipe.FromNodeID)
      {
        angle = ToolUtil.computeAngle(firstpipePts[1], firstpipePts[0], nextpipePts[1]);
      }
      else if (nextPipe.ToNodeID == firstPipe.FromNodeID)
      {
          // Swapping the links makes the first branch apply.
          angle = computeAngle(nextPipe, firstPipe);
      }
      else if (firstPipe.ToNodeID == nextPipe.ToNodeID)
      {
        angle = ToolUtil.computeAngle(firstpipePts[0], nextpipePts[1], nextpipePts[0]);
      }
      else if (firstPipe.FromNodeID == nextPipe.FromNodeID)
      {
        angle = ToolUtil.computeAngle(firstpipePts[0], firstpipePts[1], nextpipePts[1]);
      }
      else
      {
        angle = Double.NaN;
      }
      return angle;
    }
  }


}
