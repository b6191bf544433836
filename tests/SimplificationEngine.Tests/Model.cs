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
    private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");

    public Model()
    {
      Execute(File.ReadAllText("schema.sql") + File.ReadAllText(Path.Combine("examples", "sample-model.sql")));
    }

    public static SimplificationParameters Load(string config)
    {
      var param = new SimplificationParameters();
      ParameterUtil.loadUserConfig(param, Path.Combine("examples", config));
      return param;
    }

    /// <summary>
    /// run the engine; returns the highlights on the map, "table: muid, muid" each
    /// </summary>
    public List<string> Run(SimplificationParameters param, bool preview = false)
    {
      var map = new RecordingMapView();
      using (var dataTables = new DataTableContainer(_path))
      {
        var workItem = new WorkItem();
        workItem.Services.Add<IDataTableContainer>(dataTables);
        workItem.Services.Add<IMapViewAccessor>(map);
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
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
          }
        }
      }
      return string.Join(",", rows);
    }

    private SqliteConnection Open()
    {
      var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Pooling = false }.ToString());
      connection.Open();
      return connection;
    }

    public void Dispose()
    {
      File.Delete(_path);
    }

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
