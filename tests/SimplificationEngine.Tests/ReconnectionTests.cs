/*
 * Checks where a removed node's catchment and load point go and which counters count the move. In
 * the first test, merging removes N2 and MoveMethod picks the target. In the second, trimming a
 * selection reaches an upstream node by two paths. Both read the catchment C1 and a load point P2
 * placed on N2, so catchments and loads can be compared.
 */
using System.IO;
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Xunit;

namespace SimplificationEngine.Tests
{
  public class ReconnectionTests
  {
    /// <summary>
    /// The parameters are the move method, the SQL run first, the node both C1 and P2 should end
    /// on, and the expected up and down counts. Method 3 follows whichever side is shorter after
    /// the length change.
    /// </summary>
    [Theory]
    [InlineData(1, "", "N1", 1, 0)]
    [InlineData(2, "", "N3", 0, 1)]
    [InlineData(3, "UPDATE msm_Link SET Length = 50 WHERE MUID = 'L1'", "N1", 1, 0)]
    [InlineData(3, "UPDATE msm_Link SET Length = 50 WHERE MUID = 'L2'", "N3", 0, 1)]
    [InlineData(2, "UPDATE msm_Node SET TypeNo = 3 WHERE MUID = 'N3'", "N2", 0, 0)] // not onto an outlet
    [InlineData(3, "UPDATE msm_Node SET TypeNo = 3 WHERE MUID = 'N3'; UPDATE msm_Link SET Length = 50 WHERE MUID = 'L1'", "N1", 1, 0)] // an outlet on the farther side
    [InlineData(3, "UPDATE msm_Node SET TypeNo = 3 WHERE MUID = 'N1'; UPDATE msm_Link SET Length = 50 WHERE MUID = 'L1'", "N2", 0, 0)] // the nearer is an outlet
    [InlineData(5, "", "N2", 0, 0)]
    public void CatchmentsAndLoadsOfARemovedNodeMoveToTheNearestKeptNodeOfTheMoveMethod(int moveMethod, string change, string node, int up, int down)
    {
      using (var model = new Model())
      {
        // The load point sits on N2, so it moves along with C1 when N2 goes.
        model.Execute("INSERT INTO msm_LoadPoint (MUID, NodeId) VALUES ('P2', 'N2');" + change);
        var param = Model.Load("merging.xml");
        param.mergeParam.MoveMethod = moveMethod;
        model.Run(param);

        // UNION ALL keeps both rows even when they name the same node, which a plain UNION would
        // merge into one.
        Assert.Equal(node + "," + node, model.Query("SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C1' UNION ALL SELECT NodeId FROM msm_LoadPoint WHERE MUID = 'P2'"));
        // One catchment and one load move, so the load counters repeat the catchment counters.
        Assert.Equal(new[] { up, down, up, down }, new[] { param.upCatchments, param.downCatchments, param.upLoads, param.downLoads });
      }
    }

    /// <summary>
    /// Both cases give N1 two ways to reach N2: a parallel pipe, or the detour N1-X-N2 when X is
    /// removed too. The catchment still moves once and is counted once.
    /// </summary>
    [Theory]
    [InlineData("N2", "INSERT INTO msm_Link (MUID, FromNodeID, ToNodeID, TypeNo, Length, Diameter, Geometry) VALUES ('L1b', 'N1', 'N2', 1, 100, 0.5, 'LINESTRING (0 0, 100 0)')", 1)] // parallel pipes
    [InlineData("N2,X", "INSERT INTO msm_Node (MUID, TypeNo, Geometry) VALUES ('X', 1, 'POINT (50 50)'); INSERT INTO msm_Link (MUID, FromNodeID, ToNodeID, TypeNo, Length, Diameter, Geometry) VALUES ('X1', 'N1', 'X', 1, 10, 0.5, 'LINESTRING (0 0, 50 50)'), ('X2', 'X', 'N2', 1, 10, 0.5, 'LINESTRING (50 50, 100 0)')", 3)] // the shorter way through a removed node
    public void AnUpstreamNodeReachedTwiceIsTakenAtItsShortestDistance(string selected, string change, int moveMethod)
    {
      using (var model = new Model())
      {
        var selection = Path.GetTempFileName();
        // The selection file holds one MUID per line.
        File.WriteAllLines(selection, selected.Split(','));
        model.Execute(change);
        var param = Model.Load("trimming.xml");
        param.areatype = SimplificationParameters.SELECTION_FILE;
        param.TrimParam.SelectionFile = selection;
        param.TrimParam.MoveMethod = moveMethod;
        model.Run(param);
        File.Delete(selection);

        Assert.Equal("", model.Query("SELECT MUID FROM msm_Node WHERE MUID = 'N2'"));
        Assert.Equal("N1", model.Query("SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C1'"));
        Assert.Equal(1, param.upCatchments);
      }
    }
  }
}
