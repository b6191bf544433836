/*
 * Plain data for one network link: its end node IDs and its geometry as WKB bytes.
 */
using System.Collections.Generic;

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  internal class msm_NetworkLink
  {
    public List<object> Data;
    public string FromNodeID;
    public string ToNodeID;
    public byte[] Geometry;
    public List<object> fromNode;
    public List<object> toNode;

  }
}
