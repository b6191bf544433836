using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.Data;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Microsoft.Data.Sqlite;
using Microsoft.Practices.CompositeUI;

namespace SimplificationEngine.Tests
{
  /// <summary>
  /// The example's sample model in a temporary SQLite file, run through the engine as the host does.
  /// </summary>
  internal sealed class Model : IDisposable
  {
    /// <summary>
    /// Each instance has its own file, so tests that xUnit runs in parallel never touch the same
    /// model.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");

    /// <summary>
    /// A -L1-> B -L2-> C -L3-> D -L4-> E, a weir WR from B to W and a pump PU from PS to C
    /// </summary>
    public const string Structures = @"
INSERT INTO msm_Node (MUID, TypeNo, Geometry) VALUES ('A', 1, 'POINT (0 0)'), ('B', 1, 'POINT (100 0)'), ('C', 1, 'POINT (200 0)'),
  ('D', 1, 'POINT (300 0)'), ('E', 3, 'POINT (400 0)'), ('W', 1, 'POINT (100 -100)'), ('PS', 1, 'POINT (200 100)');
INSERT INTO msm_Link (MUID, FromNodeID, ToNodeID, TypeNo, Length, Diameter, MaterialID, Geometry) VALUES
  ('L1', 'A', 'B', 1, 100, 0.5, 'Concrete', 'LINESTRING (0 0, 100 0)'), ('L2', 'B', 'C', 1, 100, 0.5, 'Concrete', 'LINESTRING (100 0, 200 0)'),
  ('L3', 'C', 'D', 1, 100, 0.5, 'Concrete', 'LINESTRING (200 0, 300 0)'), ('L4', 'D', 'E', 1, 100, 0.5, 'Concrete', 'LINESTRING (300 0, 400 0)');
INSERT INTO msm_Weir (MUID, FromNodeID, ToNodeID) VALUES ('WR', 'B', 'W');
INSERT INTO msm_Pump (MUID, FromNodeID, ToNodeID) VALUES ('PU', 'PS', 'C');";

    /// <param name="sql">the model's rows; the example's sample model when none</param>
    public Model(string sql = null)
    {
      // The schema always comes first. A given sql replaces the sample model entirely instead of
      // adding to it.
      Execute(File.ReadAllText("schema.sql") + (sql ?? File.ReadAllText(Path.Combine("examples", "sample-model.sql"))));
    }

    public static SimplificationParameters Load(string config)
    {
      var param = new SimplificationParameters();
      // Configurations are always taken from the examples folder.
      ParameterUtil.loadUserConfig(param, Path.Combine("examples", config));
      return param;
    }

    /// <summary>
    /// run the engine; returns the highlights on the map, "table: muid, muid" each
    /// </summary>
    public List<string> Run(SimplificationParameters param, bool preview = false)
    {
      var map = new RecordingMapView();
      // The container is disposed before returning, so it no longer holds the file when the test
      // queries it or Dispose deletes it.
      using (var dataTables = new DataTableContainer(_path))
      {
        var workItem = new WorkItem();
        // The engine reaches the model and the map only through these services, keyed by
        // interface.
        workItem.Services.Add<IDataTableContainer>(dataTables);
        workItem.Services.Add<IMapViewAccessor>(map);
        // All the work happens in the constructor. The engine object itself is not kept.
        new LANNOLOR.Amelia.Tools.SimplificationEngine.SimplificationEngine(workItem, param, preview);
      }
      return map.Highlights;
    }

    public void Execute(string sql)
    {
      using (var connection = Open())
      using (var command = connection.CreateCommand())
      {
        command.CommandText = sql;
        // Microsoft.Data.Sqlite runs every ';'-separated statement in one command, which the tests
        // rely on when they chain changes.
        command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// the rows of a query, each with its columns joined by '|'
    /// </summary>
    public string Query(string sql)
    {
      var rows = new List<string>();
      using (var connection = Open())
      using (var command = connection.CreateCommand())
      {
        command.CommandText = sql;
        using (var reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            // Invariant formatting prints 0.5, not 0,5, under any culture. A NULL column becomes
            // "".
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
          }
        }
      }
      // No rows gives "", which tests use to assert that something is absent.
      return string.Join(",", rows);
    }

    private SqliteConnection Open()
    {
      // Without pooling, disposing the connection really closes the file. A pooled handle could
      // keep it open and make File.Delete fail on Windows.
      var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Pooling = false }.ToString());
      connection.Open();
      return connection;
    }

    public void Dispose()
    {
      File.Delete(_path);
    }

    /// <summary>
    /// This records highlights instead of drawing them, so tests can compare them as text.
    /// </summary>
    private sealed class RecordingMapView : IMapViewAccessor
    {
      public readonly List<string> Highlights = new List<string>();

      public void Highlight(string tableName, List<string> muids, bool zoomTo)
      {
        Highlights.Add(tableName + ": " + string.Join(", ", muids));
      }

      public void RefreshMap(bool zoomToExtent, bool redrawAll)
      {
      }
    }
  }
}
