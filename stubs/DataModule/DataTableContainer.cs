// Stand-in for the host's model-database layer (LANNOLOR.Amelia.DataModule), working for real over
// one SQLite model file whose schema is stubs/schema.sql. Values come back as int, double, string or null.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Dto;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.DataModule.Tables;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;
using Microsoft.Data.Sqlite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace LANNOLOR.Amelia.DataModule.Interface.Data
{
  /// <summary>
  /// The tables of one model database.
  /// </summary>
  public class DataTableContainer : IDataTableContainer, IDisposable
  {
    private readonly SqliteConnection _connection;
    private readonly ModelDataSource _dataSource;
    private readonly Dictionary<string, MUTable> _tables = new Dictionary<string, MUTable>();

    public DataTableContainer(string databasePath)
    {
      var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Mode = SqliteOpenMode.ReadWrite, Pooling = false };
      _connection = new SqliteConnection(builder.ToString());
      _connection.Open();
      _dataSource = new ModelDataSource(_connection);
    }

    public IMUTable this[string tableName] => GetTable(tableName);

    public IMUTable GetTable(string tableName)
    {
      MUTable table;
      if (!_tables.TryGetValue(tableName, out table))
      {
        table = new MUTable(_dataSource, tableName);
        _tables.Add(tableName, table);
      }
      return table;
    }

    public IDataSource DataSource => _dataSource;

    public void Dispose()
    {
      _connection.Dispose();
    }
  }

  public class ModelDataSource : IDataSource
  {
    private readonly SqliteConnection _connection;

    public ModelDataSource(SqliteConnection connection)
    {
      _connection = connection;
    }

    public Dictionary<string, INetworkConnections> GetNetworkLinksFromNodes()
    {
      var result = new Dictionary<string, INetworkConnections>();
      foreach (var table in new[] { msm_Link.MapInfoTableName, "msm_Pump", "msm_Weir", "msm_Orifice", "msm_Valve" })
      foreach (var row in Query(Select("MUID, FromNodeID, ToNodeID", table, null, null, true)))
      {
        if (row[1] != null)
          Connections(result, (string)row[1]).DownstreamFeatures.Add((string)row[0]);
        if (row[2] != null)
          Connections(result, (string)row[2]).UpstreamFeatures.Add((string)row[0]);
      }
      return result;
    }

    private static INetworkConnections Connections(Dictionary<string, INetworkConnections> links, string node)
    {
      INetworkConnections connections;
      if (!links.TryGetValue(node, out connections))
      {
        connections = new NetworkConnections();
        links.Add(node, connections);
      }
      return connections;
    }

    public List<double?> GetDoublesWhereAndOrdered(string tableName, string fieldName, string where, string orderBy, bool ascending, bool distinct, IDbTransaction transaction)
    {
      var fields = (distinct ? "DISTINCT " : "") + fieldName;
      return Query(Select(fields, tableName, where, orderBy, ascending)).Select(row => row[0] == null ? (double?)null : Convert.ToDouble(row[0])).ToList();
    }

    public Dictionary<string, byte[]> GetMuidGeometriesWhereAndOrdered(string tableName, string where, string orderBy, bool ascending, IDbTransaction transaction)
    {
      var result = new Dictionary<string, byte[]>();
      var reader = new WKTReader();
      var writer = new WKBWriter();
      foreach (var row in Query(Select("MUID, Geometry", tableName, where, orderBy, ascending)))
      {
        result[(string)row[0]] = row[1] == null ? null : writer.Write(reader.Read((string)row[1]));
      }
      return result;
    }

    public int ExecuteSqlNonQuery(string sql, IDbTransaction transaction)
    {
      return Execute(sql);
    }

    internal static string Select(string fields, string tableName, string where, string orderBy, bool ascending)
    {
      var sql = "SELECT " + fields + " FROM " + tableName;
      if (!string.IsNullOrEmpty(where))
        sql += " WHERE " + where;
      if (!string.IsNullOrEmpty(orderBy))
        sql += " ORDER BY " + orderBy + (ascending ? " ASC" : " DESC");
      return sql;
    }

    internal List<object[]> Query(string sql, params object[] args)
    {
      var rows = new List<object[]>();
      using (var command = Command(sql, args))
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          var row = new object[reader.FieldCount];
          for (int i = 0; i < row.Length; i++)
          {
            var value = reader.GetValue(i);
            row[i] = value is DBNull ? null : value is long ? Convert.ToInt32(value) : value;
          }
          rows.Add(row);
        }
      }
      return rows;
    }

    internal int Execute(string sql, params object[] args)
    {
      using (var command = Command(sql, args))
      {
        return command.ExecuteNonQuery();
      }
    }

    private SqliteCommand Command(string sql, object[] args)
    {
      var command = _connection.CreateCommand();
      command.CommandText = sql;
      for (int i = 0; i < args.Length; i++)
      {
        // SQLite has no NaN: an undefined value is stored as NULL
        var value = args[i] == null || (args[i] is double && double.IsNaN((double)args[i])) ? DBNull.Value : args[i];
        command.Parameters.AddWithValue("$p" + i, value);
      }
      return command;
    }
  }
}

namespace LANNOLOR.Amelia.DataModule.Tables
{
  using LANNOLOR.Amelia.DataModule.Interface.Data;

  /// <summary>
  /// One table of the model database.
  /// </summary>
  public class MUTable : IMUFromToNodesTable
  {
    private readonly ModelDataSource _source;
    private readonly string _tableName;

    public MUTable(ModelDataSource source, string tableName)
    {
      _source = source;
      _tableName = tableName;
    }

    public List<string> GetMUIDs()
    {
      return GetMUIDsWhere(null, null, true);
    }

    public List<string> GetMUIDs(string fieldName, string value)
    {
      return _source.Query("SELECT MUID FROM " + _tableName + " WHERE " + fieldName + " = $p0", value).Select(row => (string)row[0]).ToList();
    }

    public List<string> GetMUIDsWhere(string where, string orderBy, bool ascending)
    {
      return _source.Query(ModelDataSource.Select("MUID", _tableName, where, orderBy, ascending)).Select(row => (string)row[0]).ToList();
    }

    private object GetValue(string muid, string fieldName)
    {
      var rows = _source.Query("SELECT " + fieldName + " FROM " + _tableName + " WHERE MUID = $p0", muid);
      return rows.Count > 0 ? rows[0][0] : null;
    }

    public int? GetInt(string muid, string fieldName)
    {
      var value = GetValue(muid, fieldName);
      return value == null ? (int?)null : Convert.ToInt32(value);
    }

    public double? GetDouble(string muid, string fieldName, bool allowNull)
    {
      var value = GetValue(muid, fieldName);
      return value == null ? (double?)null : Convert.ToDouble(value);
    }

    public string GetString(string muid, string fieldName)
    {
      return GetValue(muid, fieldName)?.ToString();
    }

    public void SetValueByCommand(string muid, string fieldName, object value)
    {
      _source.Execute("UPDATE " + _tableName + " SET " + fieldName + " = $p0 WHERE MUID = $p1", value, muid);
    }

    public string BuildWhereInContent(string fieldName, IList<string> values, bool notIn)
    {
      var list = values.Select(v => "'" + v.Replace("'", "''") + "'");
      return fieldName + (notIn ? " NOT IN (" : " IN (") + string.Join(", ", list) + ")";
    }

    public Dictionary<string, List<object>> GetMuidAndFieldsWhereOrder(List<string> fieldNames, string where, string orderBy, bool ascending)
    {
      var fields = "MUID, " + string.Join(", ", fieldNames);
      return _source.Query(ModelDataSource.Select(fields, _tableName, where, orderBy, ascending)).ToDictionary(row => (string)row[0], row => row.Skip(1).ToList());
    }

    public object GetMURow(string muid)
    {
      double length = 0.0d;
      GetLength(muid, ref length);
      return new MURow(length);
    }

    public object Get(string muid)
    {
      return new msm_Link { _FromNodeID = (string)GetValue(muid, ColumnTypes._FromNodeID), _ToNodeID = (string)GetValue(muid, ColumnTypes._ToNodeID) };
    }

    public List<Point2D> GetGeometry(string muid)
    {
      var geometry = GetGeometryEx(muid);
      return geometry == null ? null : GeoAPIHelper.GetPoints(geometry);
    }

    public Geometry GetGeometryEx(string muid)
    {
      var wkt = (string)GetValue(muid, "Geometry");
      return wkt == null ? null : new WKTReader().Read(wkt);
    }

    public string CreateUniqueMuid()
    {
      var prefix = _tableName.Substring(_tableName.IndexOf('_') + 1);
      var n = GetMUIDs().Count;
      string muid;
      do
      {
        muid = prefix + "_" + ++n;
      } while (IsMUIDExist(muid));
      return muid;
    }

    public bool IsMUIDExist(string muid)
    {
      return _source.Query("SELECT 1 FROM " + _tableName + " WHERE MUID = $p0", muid).Count > 0;
    }

    public void InsertByCommand(ref string muid, List<Point2D> geometry, Dictionary<string, object> values, IDbTransaction transaction, bool undoable, bool refreshMap)
    {
      var coordinates = geometry.Select(p => new Coordinate(p.X, p.Y)).ToArray();
      var factory = new GeometryFactory();
      Geometry shape = coordinates.Length == 1 ? (Geometry)factory.CreatePoint(coordinates[0]) : factory.CreateLineString(coordinates);
      var fields = new List<string> { "MUID", "Geometry" };
      var args = new List<object> { muid, shape.AsText() };
      foreach (var kv in values)
      {
        fields.Add(kv.Key);
        args.Add(kv.Value);
      }
      var parameters = Enumerable.Range(0, args.Count).Select(i => "$p" + i);
      _source.Execute("INSERT INTO " + _tableName + " (" + string.Join(", ", fields) + ") VALUES (" + string.Join(", ", parameters) + ")", args.ToArray());
    }

    public void GetLength(string muid, ref double length)
    {
      var value = GetDouble(muid, ColumnTypes.Length, true);
      length = value.HasValue ? value.Value : GetGeometryEx(muid).Length;
    }
  }

  /// <summary>
  /// A row of a link table.
  /// </summary>
  public class MURow : IMUFromToNodesRow
  {
    public MURow(double length)
    {
      Length = length;
    }

    public double Length { get; }
  }
}
