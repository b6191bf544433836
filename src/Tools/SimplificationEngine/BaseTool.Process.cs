/*
 * Runs one pass of a simplification tool over the model and, unless in preview, applies its
 * result. DoProcess resets the per-run state and loads the link graph before calling the
 * subclass's DoAction. After DoAction it counts features; in preview it stops there, otherwise it
 * merges each pipe group, moves catchments and loads off the features queued for deletion, stores
 * those counts in Param and finally deletes the queued features. getInterestArea picks the MUIDs a
 * tool may work on from Param.areatype, using _parseVertices for polygon areas, and
 * _MaterialofLongestPipe picks one material for a group of pipes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Dto;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.SimplificationEngine.Properties;
using LANNOLOR.Amelia.Tools.ToolCommon;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    public abstract partial class BaseTool
    {
        /// <summary>
        /// run the tool on the model that the work item's services hold
        /// </summary>
        /// <param name="param"></param>
        /// <param name="workItem"></param>
        /// <param name="bPreviewMode">true to highlight the features only, false to change the model</param>
        public void DoProcess(SimplificationParameters param, WorkItem workItem, bool bPreviewMode)
        {
            Param = param;
            _bPreviewMode = bPreviewMode;
            DataTables = workItem.Services.Get<IDataTableContainer>();
            MapViewAccessor = workItem.Services.Get<IMapViewAccessor>();
            // A set of (MUID, layer) pairs: tuples compare by value, so a feature queued twice is
            // deleted only once.
            DeleteSet = new HashSet<Tuple<string, Layers>>();
            // Keys are feature MUIDs whose catchments and loads are reconnected at the end; a key
            // is treated as a node only if it is among the node deletions, and as a link
            // otherwise.
            ReconnNodes = new Hashtable();
            linkLengths = new Dictionary<string, double>();
            netWorkLinks = DataTables.DataSource.GetNetworkLinksFromNodes();
            // The order of this list is the order in which FromNodeID and ToNodeID are requested
            // for each link.
            var fields = new List<string> { ColumnTypes._FromNodeID, ColumnTypes._ToNodeID };
            linkConnectionInfo = DataTables[msm_Link.MapInfoTableName].GetMuidAndFieldsWhereOrder(fields, null, null, true);

            // All the per-run fields above are reset before this call, so a second run on the same
            // tool does not see the sets of the first.
            DoAction(param, workItem);
            // Runs in both modes and before any merge, reconnection or deletion below.
            countFeatures();
            if (_bPreviewMode)
            {
                // In preview the model is left unchanged, and the catchment and load counts in
                // Param keep whatever values they had before this call.
                return;
            }

            // Null means there are no groups, so no merge is done; otherwise each group is handed
            // whole to mergePipes.
            if (mergeGroup != null)
            {
                foreach (Dictionary<string, object> pipes in mergeGroup)
                {
                    mergePipes(pipes);
                }
            }

            // move catchments and loads of the removed features to the kept ones
            var deleteList = _conv2Dictionary(DeleteSet);
            int upstream = 0, dwnstream = 0;
            reconnectCatchments(deleteList, ref upstream, ref dwnstream);
            Param.upCatchments = upstream;
            Param.downCatchments = dwnstream;
            // The counters are passed by ref, so without this reset reconnectLoads would start
            // from the values that reconnectCatchments left.
            upstream = 0;
            dwnstream = 0;
            reconnectLoads(deleteList, ref upstream, ref dwnstream);
            Param.upLoads = upstream;
            Param.downLoads = dwnstream;
            // Runs after the bulk reconnection, for the pairs collected in ReconnNodes.
            foreach (DictionaryEntry kv in ReconnNodes)
            {
                var type = deleteList[Layers.msm_Node].Contains((string)kv.Key) ? Layers.msm_Node : Layers.msm_Link;
                reconnectCatchment((string)kv.Key, (string)kv.Value, type);
                reconnectLoad((string)kv.Key, (string)kv.Value, type);
            }

            // Deletion comes last, so the reconnections above run while the removed features are
            // still in their tables.
            foreach (var item in DeleteSet)
            {
                DbToolUtil.Delete(DataTables, ToolUtil.GetLayerTableName(item.Item2), item.Item1);
            }
        }

        /// <summary>
        /// get the MUIDs of the layer's table inside the interest area
        /// </summary>
        /// <param name="layerID"></param>
        /// <returns></returns>
        protected IList<string> getInterestArea(Layers layerID)
        {
            var tmpParam = GetParameter();
            // Only the node layer is tested as points; every other layer, pumps and weirs
            // included, is tested as a line.
            var isPointLayer = layerID == Layers.msm_Node;
            var tableName = ToolUtil.GetLayerTableName(layerID);
            switch (Param.areatype)
            {
                case SimplificationParameters.POLYGON:
                case SimplificationParameters.DIGITIZE:
                    {
                        // The parameter name goes only into the error message, so a bad vertex
                        // names the setting it came from.
                        var polygon = Param.areatype == SimplificationParameters.POLYGON
                            ? _parseVertices(tmpParam.polygons, "polygons")
                            : _parseVertices(tmpParam.DigitiseVertices, "DigitiseVertices");
                        var inside = new List<string>();
                        foreach (var kv in DataTables.DataSource.GetMuidGeometriesWhereAndOrdered(tableName, null, null, true, null))
                        {
                            // Features without geometry can never be inside the area and are
                            // skipped.
                            if (kv.Value == null)
                            {
                                continue;
                            }
                            var geom = GeoAPIHelper.GetLinePointsFromWKB(kv.Value);
                            // A node is tested by its first coordinate only; a line is tested with
                            // all of its vertices.
                            if (isPointLayer ? NetworkUtil.IsPointInPolygon(polygon, geom[0]) : NetworkUtil.IsLineInPolygon(polygon, geom))
                            {
                                inside.Add(kv.Key);
                            }
                        }
                        return inside;
                    }

                case SimplificationParameters.NETWORK_ATTRIBUTE:
                    // the filters name nodes and pipes; the other link tables have none of their own
                    if (!isPointLayer && layerID != Layers.msm_Link)
                    {
                        return new List<string>();
                    }
                    // The filter text is used as the where clause of the MUID query on the node or
                    // pipe table.
                    return DataTables[tableName].GetMUIDsWhere(isPointLayer ? tmpParam.NodeFilter : tmpParam.PipeFilter, null, true);

                case SimplificationParameters.SELECTION_FILE:
                    {
                        // Each line is trimmed and matched exactly and case-sensitively, so "N1 "
                        // in the file selects N1 but "n1" does not; one file serves every layer.
                        var selected = new HashSet<string>(File.ReadAllLines(tmpParam.SelectionFile).Select(line => line.Trim()));
                        // Keeps the order of the table's MUID list, not the order of the file.
                        return _getMUIDListfromTable(layerID).Where(selected.Contains).ToList();
                    }

                default:
                    return _getMUIDListfromTable(layerID);
            }
        }

        /// <summary>
        /// parse polygon vertices written as "x,y;x,y;..."
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="name">the parameter that holds them</param>
        /// <returns></returns>
        private static List<Point2D> _parseVertices(string vertices, string name)
        {
            var polygon = new List<Point2D>();
            // Empty entries are dropped, so a trailing ";" is allowed and an empty string gives an
            // empty polygon without an error. For example, "350,-50;750,-50;750,50;350,50" gives
            // four points.
            foreach (var vertex in vertices.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var xy = vertex.Split(',');
                double x = 0, y = 0;
                // The invariant culture makes "." the only decimal separator, since "," separates
                // x from y; NumberStyles.Float allows spaces around each number. Any vertex that
                // is not exactly two numbers throws, so "1,2,3" or "1;2" fails.
                if (xy.Length != 2
                    || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    throw new FormatException(string.Format(Resources.BaseTool_Cannot_parse, vertex, name, vertices));
                }
                polygon.Add(new Point2D(x, y));
            }
            return polygon;
        }

        /// <summary>
        /// Gets the material of the longest pipe
        /// </summary>
        /// <param name="pipeList"></param>
        /// <returns></returns>
        private string _MaterialofLongestPipe(Dictionary<string, object> pipeList)
        {
            var dataPipe = (IMUFromToNodesTable)DataTables.GetTable(msm_Link.MapInfoTableName);
            string material = null;
            double longest = -1;
            foreach (var kv in pipeList)
            {
                // Only entries whose value is the boxed Layers.msm_Link count; a value stored as a
                // plain int is not equal to the enum and is skipped.
                if (kv.Value.Equals(Layers.msm_Link))
                {
                    double length = 0.0d;
                    dataPipe.GetLength(kv.Key, ref length);
                    // Starting at -1 lets a zero-length pipe win, and the strict ">" keeps the
                    // first pipe seen on a tie. For lengths 20, 35 and 35 the material of the
                    // first 35 is returned; with no links the result is null.
                    if (length > longest)
                    {
                        longest = length;
                        material = dataPipe.GetString(kv.Key, ColumnTypes.MaterialID);
                    }
                }
            }
            return material;
        }
    }
}
