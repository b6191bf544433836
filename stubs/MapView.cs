// Stand-in for the host's map view (LANNOLOR.Amelia.MapView.Interface.Services). The map itself is
// not rebuilt: ConsoleMapView writes each highlight to standard output.
using System;
using System.Collections.Generic;

namespace LANNOLOR.Amelia.MapView.Interface.Services
{
  public interface IMapViewAccessor
  {
    void Highlight(string tableName, List<string> muids, bool zoomTo);

    void RefreshMap(bool zoomToExtent, bool redrawAll);
  }

  public interface IMapViewLayers
  {
  }

  public class ConsoleMapView : IMapViewAccessor
  {
    public void Highlight(string tableName, List<string> muids, bool zoomTo)
    {
      Console.WriteLine("highlight " + tableName + ": " + string.Join(", ", muids));
    }

    public void RefreshMap(bool zoomToExtent, bool redrawAll)
    {
    }
  }
}
