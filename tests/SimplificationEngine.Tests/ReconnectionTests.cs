using Xunit;

namespace SimplificationEngine.Tests
{
  public class ReconnectionTests
  {
    [Theory]
    [InlineData(1, "", "N1", 1, 0)]
    [InlineData(2, "", "N3", 0, 1)]
    [InlineData(3, "UPDATE msm_Link SET Length = 50 WHERE MUID = 'L1'", "N1", 1, 0)]
    [InlineData(3, "UPDATE msm_Link SET Length = 50 WHERE MUID = 'L2'", "N3", 0, 1)]
    [InlineData(2, "UPDATE msm_Node SET TypeNo = 3 WHERE MUID = 'N3'", "N2", 0, 0)] // not onto an outlet
    [InlineData(5, "", "N2", 0, 0)]
    public void CatchmentsAndLoadsOfARemovedNodeMoveToTheNearestKeptNodeOfTheMoveMethod(int moveMethod, string change, string node, int up, int down)
    {
      using (var model = new Model())
      {
        model.Execute("INSERT INTO msm_LoadPoint (MUID, NodeId) VALUES ('P2', 'N2');" + change);
        var param = Model.Load("merging.xml");
        param.mergeParam.MoveMethod = moveMethod;
        model.Run(param);

        Assert.Equal(node + "," + node, model.Query("SELECT NodeID FROM msm_CatchCon WHERE MUID = 'C1' UNION ALL SELECT NodeId FROM msm_LoadPoint WHERE MUID = 'P2'"));
        Assert.Equal(new[] { up, down, up, down }, new[] { param.upCatchments, param.downCatchments, param.upLoads, param.downLoads });
      }
    }
  }
}
