/*
 * Runs the merging configuration on the sample model and checks that a chain of similar pipes
 * becomes one link whose MUID ends in '_Merged', that the inner node's catchment moves, and what
 * the run reports in the counters on the parameters. Each test builds a fresh temporary model, may
 * first change rows with SQL, loads merging.xml, adjusts parameters and runs the engine. Query
 * joins columns with '|' and rows with ',', so an empty string means no rows.
 */
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Xunit;

namespace SimplificationEngine.Tests
{
  public class MergingTests
  {
    /// <summary>
    /// The column order here fixes the order of the fields in the expected strings below.
    /// </summary>
    private const string NewLink = "SELECT FromNodeID, ToNodeID, TypeNo, Diameter, DwLevel, MaterialID, Manning, Geometry FROM msm_Link WHERE MUID LIKE '%_Merged'";

    [Fact]
    public void MergingReplacesAChainOfSimilarPipesWithOneLinkAndMovesTheInnerNodesCatchments()
    {
      using (var model = new Model())
      {
        var param = Model.Load("merging.xml");
        model.Run(param);

        // The two pipes N1-N2-N3 become one link from N1 to N3, and its geometry joins both pipes'
        // vertices.
        Assert.Equal("N1|N3|1|0.5|9.6|Concrete|75|LINESTRING (0 0, 100 0, 200 0)", model.Query(NewLink));
        // The UNION of the old links and the inner node must return nothing, so all three are
        // gone.
        Assert.Equal("", model.Query("SELECT MUID FROM msm_Link WHERE MUID IN ('L1', 'L2') UNION SELECT MUID FROM msm_Node WHERE MUID = 'N2'"));
        // One new link is made from two pipes, with one node removed.
        Assert.Equal(1, param.mergeToPipes);
        Assert.Equal(2, param.mergedPipes);
        Assert.Equal(1, param.mergeDeleteNodes);
        Assert.Equal("N1", model.Query("SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C1'"));
        Assert.Equal(1, param.upCatchments);
      }
    }

    [Fact]
    public void MergingPreviewHighlightsAndLeavesTheModel()
    {
      using (var model = new Model())
      {
        var param = Model.Load("merging.xml");
        // With preview set, the run only records highlights: links first, then nodes.
        var highlights = model.Run(param, true);

        Assert.Equal(new[] { "msm_Link: L1, L2", "msm_Node: N2" }, highlights);
        // The counter is still filled in preview, while the merged link is absent and C1 stays on
        // N2.
        Assert.Equal(1, param.mergeToPipes);
        Assert.Equal("", model.Query(NewLink));
        Assert.Equal("N2", model.Query("SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C1'"));
      }
    }

    [Fact]
    public void NodesWithAPumpOrWeirAreKeyNodes()
    {
      // In the Structures model, B has a weir and C has a pump, so both are kept. Only L3 and L4
      // merge, through D, into C-E, and L1 and L2 stay as they were.
      using (var model = new Model(Model.Structures))
      {
        var param = Model.Load("merging.xml");
        model.Run(param);

        Assert.Equal("C|E", model.Query("SELECT FromNodeID, ToNodeID FROM msm_Link WHERE MUID LIKE '%_Merged'"));
        Assert.Equal("A,B,C,E,PS,W", model.Query("SELECT MUID FROM msm_Node ORDER BY MUID"));
        Assert.Equal("L1,L2", model.Query("SELECT MUID FROM msm_Link WHERE MUID NOT LIKE '%_Merged' ORDER BY MUID"));
      }
    }

    [Theory]
    [InlineData("UPDATE msm_Link SET Diameter = 0.54 WHERE MUID = 'L2'", 1)]
    [InlineData("UPDATE msm_Link SET Diameter = 0.6 WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET MaterialID = 'PVC' WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET TypeNo = 3 WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET UpLevel = 9.72 WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET DwLevel = 9.0 WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET Geometry = 'LINESTRING (100 0, 150 100)' WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET FromNodeID = 'N3', ToNodeID = 'N2' WHERE MUID = 'L2'", 0)]
    [InlineData("UPDATE msm_Link SET TypeNo = 2, CrsID = 'X' WHERE MUID = 'L1'; UPDATE msm_Link SET TypeNo = 2 WHERE MUID = 'L2'", 0)] // no cross section
    public void OnlySimilarPipesAreMerged(string change, int merged)
    {
      using (var model = new Model())
      {
        model.Execute(change);
        var param = Model.Load("merging.xml");
        // These settings turn on the invert-level, slope and direction checks, so the changes to
        // L2 below can block the merge.
        param.mergeParam.similarPipeInvertIevel = true;
        param.mergeParam.similarPipeInvertLevelDif = 0.05f;
        param.mergeParam.similarSlope = true;
        param.mergeParam.SlopeLowLimit = 1;
        param.mergeParam.similarSlopeDif = 0.1f;
        param.mergeParam.SimilarPipeDirection = true;
        param.mergeParam.SimilarPipeDirectionDiff = 30;
        model.Run(param);

        Assert.Equal(merged, param.mergeToPipes);
      }
    }

    /// <summary>
    /// Each case puts L2 at diameter 0.54 over length 300. If L1 keeps 0.5 over 100, weighting by
    /// length gives (0.5×100 + 0.54×300)/400 = 0.53.
    /// </summary>
    [Theory]
    [InlineData(0, 0.53)] // weighted by length
    [InlineData(1, 0.5)]  // smallest
    [InlineData(2, 0.54)] // largest
    public void TheNewLinksSizeFollowsTheMergeMethod(int mergeMethodSize, double diameter)
    {
      using (var model = new Model())
      {
        model.Execute("UPDATE msm_Link SET Diameter = 0.54, Length = 300 WHERE MUID = 'L2'");
        var param = Model.Load("merging.xml");
        param.mergeParam.mergeMethodSize = mergeMethodSize;
        model.Run(param);

        // The value is rounded in SQL and parsed with the invariant culture, so float noise and
        // the machine's locale don't affect the comparison.
        Assert.Equal(diameter, double.Parse(model.Query("SELECT round(Diameter, 6) FROM msm_Link WHERE MUID LIKE '%_Merged'"), System.Globalization.CultureInfo.InvariantCulture));
      }
    }
  }
}
