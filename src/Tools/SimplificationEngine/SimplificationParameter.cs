using System;
using LANNOLOR.Amelia.Tools.ToolCommon;


namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  /// <summary>
  /// Parameter used by simplification.
  /// </summary>
  public class SimplificationParameter
  {
    /// <summary>
    /// Field flags
    /// </summary>
    public string Flags { get; set; }

    /// <summary>
    /// Field useCurrentSelection
    /// </summary>
    public bool UseCurrentSelection { get; set; }

    /// <summary>
    /// Field createResultSelection
    /// </summary>
    public bool CreateResultSelection { get; set; }

    /// <summary>
    /// Field createSummaryReport
    /// </summary>
    public bool CreateSummaryReport { get; set; }

    /// <summary>
    /// Field selectionID
    /// </summary>
    public string SelectionID { get; set; }

    /// <summary>
    /// Field reportFilePath
    /// </summary>
    public string ReportFilePath { get; set; }
    public string PipeFilter { get; set; }

    public string ReportFile { get; set; }
    public string DigitiseVertices { get; set; }
    public string NodeFilter { get; set; }
    public int MoveMethod { get; set; }
    public string SelectionFile { get; set; }

    public string RequiredSelectionFile { get; set; }

    #region Sets
    public int method { get; set; }
    public int System { get; set; }
    public int areatype { get; set; }
    public string polygons { get; set; }

    /// <summary>
    /// mark current selected boundary, boundary value.
    /// </summary>
    public string PolygonIdentifier { get; set; }
    /// <summary>
    /// mark current selected boundary, boundary field name.
    /// But it set the current select boundary. Do not change it.
    /// </summary>
    public string PolygonIDField { get; set; }
    #endregion

  }
}
