/*
 * Runs the scrubbing configuration and checks which nodes and pipes it removes: unlinked nodes,
 * short dead ends, thin pipes and unlinked pipes. It also checks where their catchments and loads
 * go. Some tests replace scrubParam with a ScrubbingParam that sets only one option, so they check
 * a single rule alone. The preview test checks that highlights are reported while rows and
 * connections stay unchanged.
 */
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Xunit;

namespace SimplificationEngine.Tests
{
  public class ScrubbingTests
  {
    [Fact]
    public void ScrubbingRemovesUnlinkedNodesShortDeadEndsThinAndUnlinkedPipesAndMovesTheirConnections()
    {
      using (var model = new Model())
      {
        var param = Model.Load("scrubbing.xml");
        model.Run(param);

        // Seven nodes and six links remain, so with 5 nodes and 3 pipes removed, the model held 12
        // and 9, as the preview test shows.
        Assert.Equal("BAS,N1,N2,N3,N4,N5,OUT", model.Query("SELECT MUID FROM msm_Node ORDER BY MUID"));
        Assert.Equal("D2,L1,L2,L3,L4,L5", model.Query("SELECT MUID FROM msm_Link ORDER BY MUID"));
        Assert.Equal(5, param.removedNodes);
        Assert.Equal(3, param.removedPipes);
        // downstream: DE's catchment to N4, B1's to the link below it, S1's load to N3
        Assert.Equal("C1|N2|,C2|N4|,C3|N5|,C4||L3", model.Query("SELECT * FROM msm_CatchCon ORDER BY MUID"));
        Assert.Equal("P1|N3|", model.Query("SELECT * FROM msm_LoadPoint"));
        Assert.Equal(2, param.downCatchments);
        Assert.Equal(1, param.downLoads);
      }
    }

    [Fact]
    public void ScrubbingPreviewHighlightsAndLeavesTheModel()
    {
      using (var model = new Model())
      {
        var param = Model.Load("scrubbing.xml");
        var highlights = model.Run(param, true);

        // The unlinked node U1 is highlighted first, then the removed links, then the other
        // removed nodes.
        Assert.Equal(new[] { "msm_Node: U1", "msm_Link: B1, D1, I1", "msm_Node: S1, DE, I1, I2" }, highlights);
        Assert.Equal(5, param.removedNodes);
        // The counts stay at 12 nodes and 9 links, and C2 still names DE, so preview changed
        // nothing.
        Assert.Equal("12|9|DE", model.Query("SELECT (SELECT COUNT(*) FROM msm_Node), (SELECT COUNT(*) FROM msm_Link), (SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C2')"));
      }
    }

    [Fact]
    public void NodesJoinedOnlyByAPumpOrWeirAreNotUnlinked()
    {
      using (var model = new Model(Model.Structures))
      {
        var param = Model.Load("scrubbing.xml");
        // A new ScrubbingParam drops every option from scrubbing.xml except unlinked-node removal.
        param.scrubParam = new ScrubbingParam { MoveMethod = 2, removeUnlinkedNodes = true };
        model.Run(param);

        // W and PS touch only the weir and the pump, yet they stay. D stays too, because nothing
        // merges here.
        Assert.Equal("A,B,C,D,E,PS,W", model.Query("SELECT MUID FROM msm_Node ORDER BY MUID"));
        Assert.Equal(0, param.removedNodes);
      }
    }

    [Fact]
    public void ADeadEndPipeWithoutOneOfItsNodesGoesWithItsOtherNode()
    {
      using (var model = new Model())
      {
        // X1 has no ToNodeID and Y1 has no FromNodeID, and both are 5 long.
        model.Execute(@"INSERT INTO msm_Node (MUID, TypeNo, Geometry) VALUES ('XN', 1, 'POINT (800 0)'), ('YN', 1, 'POINT (900 0)');
INSERT INTO msm_Link (MUID, FromNodeID, ToNodeID, TypeNo, Length, Diameter, Geometry) VALUES
  ('X1', 'XN', NULL, 1, 5, 0.5, 'LINESTRING (800 0, 810 0)'), ('Y1', NULL, 'YN', 1, 5, 0.5, 'LINESTRING (890 0, 900 0)')");
        var param = Model.Load("scrubbing.xml");
        param.scrubParam = new ScrubbingParam { MoveMethod = 2, removeDeadEndPipesLessThan = true, pipeLength = 20 };
        model.Run(param);

        // With the limit at 20, both pipes and their single nodes are removed.
        Assert.Equal("", model.Query("SELECT MUID FROM msm_Node WHERE MUID IN ('XN', 'YN') UNION SELECT MUID FROM msm_Link WHERE MUID IN ('X1', 'Y1')"));
      }
    }

    /// <summary>
    /// DE gets type 1, 2 or 3 before the run. D1 goes at a limit of 20 but stays at 5.
    /// </summary>
    [Theory]
    [InlineData(1, 20, true)]
    [InlineData(2, 20, false)] // basin
    [InlineData(3, 20, false)] // outlet
    [InlineData(1, 5, false)]  // longer than pipeLength
    public void ADeadEndPipeGoesWithItsEndNodeWhenShortAndNotEndingInABasinOrOutlet(int endNodeType, float pipeLength, bool removed)
    {
      using (var model = new Model())
      {
        model.Execute("UPDATE msm_Node SET TypeNo = " + endNodeType + " WHERE MUID = 'DE'");
        var param = Model.Load("scrubbing.xml");
        param.scrubParam = new ScrubbingParam { MoveMethod = 2, removeDeadEndPipesLessThan = true, pipeLength = pipeLength };
        model.Run(param);

        // The join to the FromNodeID returns nothing once D1 or DE is gone.
        Assert.Equal(removed ? "" : "D1|DE", model.Query("SELECT l.MUID, n.MUID FROM msm_Link l JOIN msm_Node n ON n.MUID = l.FromNodeID WHERE l.MUID = 'D1'"));
        // D2 starts at BAS and is kept in every case.
        Assert.Equal("D2|BAS", model.Query("SELECT l.MUID, n.MUID FROM msm_Link l JOIN msm_Node n ON n.MUID = l.FromNodeID WHERE l.MUID = 'D2'"));
      }
    }
  }
}
