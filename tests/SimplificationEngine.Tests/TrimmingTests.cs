/*
 * Runs the trimming configuration and checks that the links, nodes and weir inside the chosen area
 * are removed, with catchments moving upstream. The area type decides which features count as
 * inside: a polygon, node and pipe filters, a selection file of MUIDs, or the complete model. A
 * vertex list with an unreadable value must stop the run with a FormatException.
 */
using System;
using System.IO;
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Xunit;

namespace SimplificationEngine.Tests
{
  public class TrimmingTests
  {
    [Fact]
    public void TrimmingRemovesTheLinksAndNodesInsideTheAreaAndMovesTheirCatchmentsUpstream()
    {
      using (var model = new Model())
      {
        var param = Model.Load("trimming.xml");
        model.Run(param);

        // Five nodes and four pipes go, and the weir table ends up empty.
        Assert.Equal("DE,N1,N2,N3,N4,S1,U1", model.Query("SELECT MUID FROM msm_Node ORDER BY MUID"));
        Assert.Equal("B1,D1,L1,L2,L3", model.Query("SELECT MUID FROM msm_Link ORDER BY MUID"));
        Assert.Equal("", model.Query("SELECT MUID FROM msm_Weir"));
        Assert.Equal(5, param.removedNodes);
        Assert.Equal(4, param.removedPipes);
        // C3 moves upstream to N4, and this is the one upstream move counted.
        Assert.Equal("N4", model.Query("SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C3'"));
        Assert.Equal(1, param.upCatchments);
      }
    }

    /// <summary>
    /// The square from -50 to 150 by -50 to 50 covers N1 and N2, so they go along with L1 and L2.
    /// The filters remove BAS and B1. The selection removes U1 and L5. COMPLETE removes everything.
    /// </summary>
    [Theory]
    [InlineData(SimplificationParameters.POLYGON, "-50,-50;150,-50;150,50;-50,50", "BAS,DE,I1,I2,N3,N4,N5,OUT,S1,U1", "B1,D1,D2,I1,L3,L4,L5,W1")]
    [InlineData(SimplificationParameters.NETWORK_ATTRIBUTE, null, "DE,I1,I2,N1,N2,N3,N4,N5,OUT,S1,U1", "D1,D2,I1,L1,L2,L3,L4,L5,W1")]
    [InlineData(SimplificationParameters.SELECTION_FILE, null, "BAS,DE,I1,I2,N1,N2,N3,N4,N5,OUT,S1", "B1,D1,D2,I1,L1,L2,L3,L4,W1")]
    [InlineData(SimplificationParameters.COMPLETE, null, "", "")]
    public void TheAreaTypeLimitsTheWorkToItsFeatures(int areatype, string polygons, string keptNodes, string keptLinks)
    {
      using (var model = new Model())
      {
        var selection = Path.GetTempFileName();
        // The selection line " L5 " is padded with spaces, and L5 is still removed, so the padding
        // is tolerated.
        File.WriteAllLines(selection, new[] { "U1", " L5 " });
        var param = Model.Load("trimming.xml");
        param.areatype = areatype;
        param.TrimParam.polygons = polygons;
        param.TrimParam.NodeFilter = "TypeNo = 2";
        param.TrimParam.PipeFilter = "Diameter < 0.3";
        param.TrimParam.SelectionFile = selection;
        model.Run(param);
        File.Delete(selection);

        Assert.Equal(keptNodes, model.Query("SELECT MUID FROM msm_Node ORDER BY MUID"));
        // Weirs are listed together with the links, so W1's fate is checked too.
        Assert.Equal(keptLinks, model.Query("SELECT MUID FROM msm_Link UNION SELECT MUID FROM msm_Weir ORDER BY MUID"));
      }
    }

    [Fact]
    public void AVertexThatDoesNotParseIsRefused()
    {
      using (var model = new Model())
      {
        var param = Model.Load("trimming.xml");
        param.TrimParam.DigitiseVertices = "0,0;x,1;1,1";
        // The message must match exactly, naming the bad vertex, the parameter and the whole
        // string.
        var error = Assert.Throws<FormatException>(() => model.Run(param));
        Assert.Equal("Unable to parse value 'x,1' for 'DigitiseVertices' in '0,0;x,1;1,1'", error.Message);
      }
    }
  }
}
