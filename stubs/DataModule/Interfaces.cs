// Stand-in for the host's model-database interfaces (LANNOLOR.Amelia.DataModule.Interface*,
// .Dto, .Services.DataSource.DataTypes). Their SQLite implementation is in DataTableContainer.cs.
using System.Collections.Generic;
using System.Data;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.SharedComponents;
using NetTopologySuite.Geometries;

namespace LANNOLOR.Amelia.DataModule.Interface
{
  public interface IDataSource
  {
    /// <summary>
    /// node MUID -> its links; only nodes that have links
    /// </summary>
    Dictionary<string, INetworkConnections> GetNetworkLinksFromNodes();

    List<double?> GetDoublesWhereAndOrdered(string tableName, string fieldName, string where, string orderBy, bool ascending, bool distinct, IDbTransaction transaction);

    /// <summary>
    /// MUID -> geometry as WKB
    /// </summary>
    Dictionary<string, byte[]> GetMuidGeometriesWhereAndOrdered(string tableName, string where, string orderBy, bool ascending, IDbTransaction transaction);

    int ExecuteSqlNonQuery(string sql, IDbTransaction transaction);
  }
}

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
  public interface IDataTableContainer
  {
    IMUTable this[string tableName] { get; }

    IMUTable GetTable(string tableName);

    IDataSource DataSource { get; }
  }

  public interface IMUTable
  {
    List<string> GetMUIDs();

    List<string> GetMUIDs(string fieldName, string value);

    List<string> GetMUIDsWhere(string where, string orderBy, bool ascending);

    int? GetInt(string muid, string fieldName);

    double? GetDouble(string muid, string fieldName, bool allowNull);

    string GetString(string muid, string fieldName);

    void SetValueByCommand(string muid, string fieldName, object value);

    string BuildWhereInContent(string fieldName, IList<string> values, bool notIn);

    /// <summary>
    /// MUID -> the values of the fields, in their order
    /// </summary>
    Dictionary<string, List<object>> GetMuidAndFieldsWhereOrder(List<string> fieldNames, string where, string orderBy, bool ascending);

    object GetMURow(string muid);
  }

  public interface IMUGeomTable : IMUTable
  {
    object Get(string muid);

    List<Point2D> GetGeometry(string muid);

    Geometry GetGeometryEx(string muid);

    string CreateUniqueMuid();

    bool IsMUIDExist(string muid);

    void InsertByCommand(ref string muid, List<Point2D> geometry, Dictionary<string, object> values, IDbTransaction transaction, bool undoable, bool refreshMap);
  }

  public interface IMUFromToNodesTable : IMUGeomTable
  {
    void GetLength(string muid, ref double length);
  }

  public interface IMUFromToNodesRow
  {
    double Length { get; }
  }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes
{
  public interface INetworkConnections
  {
    /// <summary>
    /// links whose ToNodeID is the node
    /// </summary>
    IList<string> UpstreamFeatures { get; }

    /// <summary>
    /// links whose FromNodeID is the node
    /// </summary>
    IList<string> DownstreamFeatures { get; }
  }

  public class NetworkConnections : INetworkConnections
  {
    public IList<string> UpstreamFeatures { get; } = new List<string>();

    public IList<string> DownstreamFeatures { get; } = new List<string>();
  }
}

namespace LANNOLOR.Amelia.DataModule.Dto
{
  public class msm_Link
  {
    public const string MapInfoTableName = "msm_Link";

    public string _FromNodeID;
    public string _ToNodeID;
  }

  public class msm_Node
  {
    public const string MapInfoTableName = "msm_Node";
  }

  public class msm_CatchCon
  {
    public const string MapInfoTableName = "msm_CatchCon";
  }

  public class msm_LoadPoint
  {
    public const string MapInfoTableName = "msm_LoadPoint";
  }
}
