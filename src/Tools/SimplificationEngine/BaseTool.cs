/*
 * Supports network simplification tools in two ways: it merges chains of links into single new
 * links, and it finds where catchment connections and load points on removed features should be
 * reattached. Features to remove collect in DeleteSet as MUID-and-layer pairs, and merge groups
 * collect in mergeGroup; countFeatures tallies both into Param. mergePipes turns one chain, given
 * as an ordered MUID-to-layer dictionary, into a new link whose size, invert, material and
 * friction come from the old links, and schedules the old links and inner nodes for deletion.
 * reconnectCatchments and reconnectLoads call findReconnections, which runs a length-weighted
 * search over netWorkLinks and linkConnectionInfo and records targets in ReconnNodes; Param,
 * DataTables, those maps and linkLengths must be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Dto;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Amelia.Tools.ToolCommon.ToolManagement;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    public abstract partial class BaseTool
    {
        protected bool BatchMode;

        /// <summary>
        /// Starts null in the constructor; findReconnections copies Param.CatchmentsBDisconnected
        /// into it whenever a feature gets no usable reconnection target.
        /// </summary>
        private string _catchmentsBDisconnected;

        /// <summary>
        /// Filled from Param.LoadsBDisconnected at the same point as _catchmentsBDisconnected, that
        /// is, whenever findReconnections ends with 0.
        /// </summary>
        private string _loadsBDisconnected;

        /// <summary>
        /// Gives access to the model tables by name; every table read and write in this class goes
        /// through it.
        /// </summary>
        private IDataTableContainer _dataTables;

        /// <summary>
        /// Pairs of MUID and layer scheduled for removal. Tuples compare by value, so adding the
        /// same MUID and layer twice keeps one entry. mergePipes adds to this field directly, so it
        /// must hold a set before merging.
        /// </summary>
        private HashSet<Tuple<string, Layers>> _deleteSet;

        /// <summary>
        /// Each item is read as a Dictionary&lt;string, object&gt; that maps MUID to layer, one
        /// item per merge group; getMergeToCount and getMergeFromCount count from it.
        /// </summary>
        private IList _mergeGroup;

        private Parameters _parameters;

        private IMapViewAccessor _mapViewAccessor;

        private IMapViewLayers _mapViewLayer;

        private string _currNetworkName;

        /// <summary>
        /// Maps a removed feature's MUID to the MUID chosen for its reconnection; findReconnections
        /// adds an entry only when the MUID has none yet, so the first target found is kept.
        /// </summary>
        private Hashtable _reconnNodes;

        protected bool _bPreviewMode = false;

        /// <summary>
        /// Keyed by node MUID, giving the MUIDs of the node's upstream and downstream links. The
        /// neighbour lookups load it from the data source when it is null, but the GetNode* helpers
        /// read it directly and need it already set.
        /// </summary>
        protected Dictionary<string, INetworkConnections> netWorkLinks;

        /// <summary>
        /// Keyed by link MUID; element 0 is read as the link's from-node MUID and element 1 as its
        /// to-node MUID. The neighbour lookups ignore any link that has no entry here.
        /// </summary>
        protected Dictionary<string, List<object>> linkConnectionInfo;

        /// <summary>
        /// Cache of link lengths by link MUID. findUltimateNodeByWeight fills it the first time it
        /// crosses a link, so later searches skip the table lookup. It must hold a dictionary
        /// before any search runs.
        /// </summary>
        private Dictionary<string, double> linkLengths;

        /// <summary>
        /// Each concrete tool performs its simplification here, using the given parameters and work
        /// item.
        /// </summary>
        protected abstract void DoAction(SimplificationParameters param, WorkItem workItem);

        /// <summary>
        /// Create a new instance of a tool for the given network.
        /// </summary>
        /// <param name="currNetworkName"></param>
        protected BaseTool(string currNetworkName)
        {
            _currNetworkName = currNetworkName;

            _catchmentsBDisconnected = null;
        }

        /// <summary>
        /// Settings for the current run. countFeatures writes its tallies back into it, and
        /// merging, friction and reconnection read their options from it.
        /// </summary>
        protected SimplificationParameters Param { get; set; }

        /// <summary>
        /// list of names groups
        /// </summary>
        protected HashSet<Tuple<string, Layers>> DeleteSet
        {
            get { return _deleteSet; }
            set { _deleteSet = value; }
        }

        protected Hashtable ReconnNodes
        {
            get { return _reconnNodes; }
            set { _reconnNodes = value; }
        }

        protected IList tobeMergedPipes { get; set; }

        protected IDataTableContainer DataTables
        {
            get { return _dataTables; }
            set { _dataTables = value; }
        }

        protected IMapViewAccessor MapViewAccessor
        {
            get { return _mapViewAccessor; }
            set { _mapViewAccessor = value; }
        }

        protected IList mergeGroup
        {
            get { return _mergeGroup; }
            set { _mergeGroup = value; }
        }

        public string CatchmentsBDisconnected
        {
            get
            {
                return _catchmentsBDisconnected;
            }
            set
            {
                _catchmentsBDisconnected = value;
            }
        }

        /// <summary>
        /// Counts merge groups, one per new link to be created; returns 0 when no groups are set.
        /// </summary>
        private int getMergeToCount()
        {
            if (_mergeGroup == null)
            {
                return 0;
            }
            return _mergeGroup.Count;
        }

        /// <summary>
        /// Returns the number of link entries across all merge groups and reports every non-link
        /// entry through nodeCount. Example: groups {P1: link, N1: node, P2: link} and {P3: link,
        /// P4: link} give 4, with nodeCount 1.
        /// </summary>
        private int getMergeFromCount(out int nodeCount)
        {
            nodeCount = 0;
            if (_mergeGroup == null)
            {
                return 0;
            }
            var count = 0;
            foreach (var item in _mergeGroup)
            {
                // Each item must be a dictionary. Any other item type makes dic null, and the
                // inner foreach then throws.
                Dictionary<string, object> dic = item as Dictionary<string, object>;
                foreach (var v in dic)
                {
                    // Values are boxed Layers, so Equals matches only an entry whose layer is
                    // exactly msm_Link; every other entry is counted as a node.
                    if (v.Value.Equals(Layers.msm_Link))
                    {
                        count += 1;
                    }
                    else
                    {
                        nodeCount += 1;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Gets the number of links connected to the node (upstream and downstream)
        /// </summary>
        /// <param name="nodeMuid"></param>
        /// <returns></returns>
        protected int GetNodeConnectedLinkCount(string nodeMuid)
        {
            // Adds the downstream and upstream link counts. A node missing from netWorkLinks, or
            // one with null lists, contributes 0. Example: two downstream links and one upstream
            // link give 3. netWorkLinks must already be loaded, or ContainsKey throws.
            var linkCount = 0;
            if (netWorkLinks.ContainsKey(nodeMuid))
            {
                var tmp = netWorkLinks[nodeMuid];
                if (tmp.DownstreamFeatures != null)
                    linkCount = tmp.DownstreamFeatures.Count;
                if (tmp.UpstreamFeatures != null)
                    linkCount += tmp.UpstreamFeatures.Count;
            }
            return linkCount;
        }

        protected List<string> GetNodeDownstreamLinks(string nodeMuid)
        {
            // Returns a new list each time, so callers may change it without touching
            // netWorkLinks. Null, empty or unknown MUIDs yield an empty list.
            if (string.IsNullOrEmpty(nodeMuid))
                return new List<string>();
            if (netWorkLinks.ContainsKey(nodeMuid))
            {
                var tmp = netWorkLinks[nodeMuid];
                if (tmp.DownstreamFeatures != null)
                    return new List<string>(tmp.DownstreamFeatures);
                else
                    return new List<string>();
            }
            else
                return new List<string>();
        }

        protected List<string> GetNodeUpstreamLinks(string nodeMuid)
        {
            // Mirrors GetNodeDownstreamLinks for the upstream side, with the same copy and
            // empty-list rules.
            if (string.IsNullOrEmpty(nodeMuid))
                return new List<string>();
            if (netWorkLinks.ContainsKey(nodeMuid))
            {
                var tmp = netWorkLinks[nodeMuid];
                if (tmp.UpstreamFeatures != null)
                    return new List<string>(tmp.UpstreamFeatures);
                else
                    return new List<string>();
            }
            else
                return new List<string>();
        }

        /// <summary>
        /// 对link进行合并操作，子类会有实现
        /// </summary>
        /// <param name="param"></param>
        protected virtual void doMerge(SimplificationParameters param)
        {
        }

        /// <summary>
        /// count numbers of deleting features
        /// </summary>
        private void countFeatures()
        {
            if (DeleteSet == null || DeleteSet.Count == 0)
            {
                Param.removedNodes = 0;
                Param.removedPipes = 0;
            }
            // Each DeleteSet entry counts once, by its layer; entries of any other layer are
            // ignored. These totals are what Param finally holds.
            var nodeCount = 0;
            var pipeCount = 0;
            if (DeleteSet != null)
            {
                foreach (var kv in DeleteSet)
                {
                    switch (kv.Item2)
                    {
                        case Layers.msm_Link:
                            pipeCount++;
                            break;
                        case Layers.msm_Node:
                            nodeCount++;
                            break;
                    }
                }
            }
            Param.removedNodes = nodeCount;
            Param.removedPipes = pipeCount;
            // mergeToPipes is the number of groups and mergedPipes the number of link entries
            // inside them, while mergeDeleteNodes gets the groups' node entries. Example: three
            // groups holding seven links and four nodes give 3, 7 and 4.
            Param.mergeToPipes = getMergeToCount();
            var n = 0;
            Param.mergedPipes = getMergeFromCount(out n);
            Param.mergeDeleteNodes = n;
        }

        /// <summary>
        /// get the MUID list of the table of the given layer
        /// </summary>
        private List<string> _getMUIDListfromTable(Layers layerID)
        {
            // Resolves the layer's table name through ToolUtil and returns all MUIDs in that
            // table.
            return DataTables[ToolUtil.GetLayerTableName(layerID)].GetMUIDs();
        }

        /// <summary>
        /// according to configure file
        /// decide pipe type to do simplification or not, by networkType
        /// </summary>
        /// <param name="pipeTypeNo"></param>
        /// <returns></returns>
        protected bool checkNetworkType(int pipeTypeNo)
        {
            // True only when network-type filtering is on, the system is MIKE11 or MIKE11SWMM, and
            // the pipe type minus one equals Param.networkType. Type 0 is rejected before the
            // shift. Example: pipeTypeNo 3 with networkType 2 gives 2 == 2, so true. With
            // useNetworkType off, every type gives false.
            var bRet = false;
            if (Param.useNetworkType)
            {
                if (Param.system == (int)NetworkType.MIKE11 || Param.system == (int)NetworkType.MIKE11SWMM)
                {
                    if (pipeTypeNo == 0)
                    {
                        return bRet;
                    }
                    // Shifts the stored type down by one to line up with Param.networkType's
                    // numbering; for example, type 1 compares as 0.
                    pipeTypeNo--;

                    if (pipeTypeNo == Param.networkType)
                    {
                        bRet = true;
                    }
                }
            }
            return bRet;
        }

        protected bool isNodeConnectedWithOtherPart(string muid, IList list)
        {
            return false;
        }

        /// <summary>
        /// merge piped
        /// </summary>
        /// <param name="pipes">string is pipe's muid; layer to decide whether to be kept or deleted</param>
        /// <returns></returns>
        public void mergePipes(Dictionary<string, object> pipes)
        {
            // pipes must list the chain in enumeration order as link, node, link, ..., link, with
            // each value a Layers. That order decides which link sets the type, the direction of
            // the new geometry and where the invert is read. Inner nodes listed here are deleted
            // along with the links.
            var dLocationList = new List<Point2D>();
            var dNodeFromID = new List<string>();
            var dNodeToID = new List<string>();
            msm_Link firstpipe = null;
            // The old links are read, and the new link is inserted, through the link table; the
            // node table supplies end-point coordinates.
            var table = (IMUGeomTable)_dataTables[msm_Link.MapInfoTableName];
            var nodetable = (IMUGeomTable)_dataTables[msm_Node.MapInfoTableName];
            var isFirstPipe = true;

            var sizeAttribs = new List<string>(); // diameter
            var frictionAttribs = new List<string>(); //Manning
            // Uses the TypeNo of the first link in enumeration order. First throws
            // InvalidOperationException when pipes holds no link. A missing TypeNo converts to 0,
            // which matches no case below.
            var type = Convert.ToInt32((from v in pipes where v.Value.Equals(Layers.msm_Link) select DataTables.GetTable(msm_Link.MapInfoTableName).GetInt(v.Key, ColumnTypes.TypeNo)).First());
            // The type picks which size columns get merged. Any other type leaves sizeAttribs
            // empty, so no size value is written to the new link.
            switch (type)
            {
                case 1: //pipe
                case 4: //culvert
                case 5: //orifici
                    sizeAttribs.Add(ColumnTypes.Diameter);
                    break;
                case 3: //tabulated
                    sizeAttribs.Add(ColumnTypes.Height);
                    sizeAttribs.Add("Width");
                    break;
                case 2: //river
                    sizeAttribs.Add(ColumnTypes.CrsID);
                    break;
            }

            // set diameter/crossSection for new pipe
            var mergedAttr = _getPipeValueforNewPipe(pipes, sizeAttribs, Param.mergeParam.mergeMethodSize);
            // Item1 is the level for the new link, and Item2 chooses which level column it is
            // written to.
            var invert = _SetInvertToNewPipe(pipes);
            var materialID = _MaterialofLongestPipe(pipes);
            //MANNING 2007
            frictionAttribs.Add(ColumnTypes.Manning);
            frictionAttribs.Add("Rough");
            frictionAttribs.Add("HWCoef");
            frictionAttribs.Add("ManBott");
            frictionAttribs.Add("ManTop");
            frictionAttribs.Add("ManExp");
            int fricTypeNoFirst;
            int fricNoFirst;
            // Also returns the FricTypeNo and FricNo for the new link; -1 means none was found,
            // and that column is then left out.
            var newAttrColl = _SetFrictionLossToNewPipe(pipes, frictionAttribs, out fricTypeNoFirst, out fricNoFirst);

            //每个管道
            foreach (var item in pipes)
            {
                var keyMuid = item.Key;
                if (item.Value.Equals(Layers.msm_Link))
                {
                    msm_Link currentPipe = (msm_Link)table.Get(keyMuid);
                    if (isFirstPipe)
                    {
                        isFirstPipe = false;
                        firstpipe = currentPipe;
                    }
                    // one of the merged pipe nodes
                    dLocationList.Add(nodetable.GetGeometry(currentPipe._FromNodeID)[0]);
                    _deleteSet.Add(Tuple.Create<string, Layers>(keyMuid, Layers.msm_Link));
                    dNodeFromID.Add(currentPipe._FromNodeID);
                    dNodeToID.Add(currentPipe._ToNodeID);
                }
            }

            // Listed nodes are inner nodes. They are deleted and dropped from both end-ID lists,
            // so what remains are the chain's outer ends. Example: P1 A→N and P2 N→B with N listed
            // leave from [A] and to [B], so the new link runs from A to B.
            foreach (var item in pipes)
            {
                if (item.Value.Equals(Layers.msm_Node))
                {
                    var muid = item.Key;
                    _deleteSet.Add(Tuple.Create<string, Layers>(muid, Layers.msm_Node));

                    dNodeFromID.RemoveAll(item2 => item2 == muid);
                    dNodeToID.RemoveAll(item3 => item3 == muid);
                }
            }

            // Keeps the [0] lookups below from throwing when every end ID was removed; the new
            // link then gets an empty string for that end.
            if (dNodeToID.Count == 0)
            {
                dNodeToID.Add("");
            }

            if (dNodeFromID.Count == 0)
            {
                dNodeFromID.Add("");
            }

            // Column values for the inserted link, starting with the two outer end IDs.
            var newInOutNode = new Dictionary<string, object>
        {
            {ColumnTypes._FromNodeID, dNodeFromID[0]}, 
            {ColumnTypes._ToNodeID, dNodeToID[0]}
        };

            // Size values go in the order of sizeAttribs, which is the order the merge produced
            // them.
            int index = 0;
            foreach (var str in sizeAttribs)
            {
                newInOutNode.Add(str, mergedAttr[index++]);
            }

            newInOutNode.Add(ColumnTypes.TypeNo, type);

            // The to-end point always ends up last. If the first link's from node is not the
            // chosen start, the gathered from points are reversed. Example: points [a, b] with end
            // e become [e, a, b], then [b, a, e]. Otherwise they give [a, b, e].
            if (firstpipe._FromNodeID != dNodeFromID.ElementAt(0))
            {
                dLocationList.Insert(0, nodetable.GetGeometry(dNodeToID.ElementAt(0))[0]);
                dLocationList.Reverse();
            }
            else
            {
                dLocationList.Add(nodetable.GetGeometry(dNodeToID.ElementAt(0))[0]);
            }

            // Item2 true writes the level to UpLevel and false writes it to DwLevel; every path in
            // _SetInvertToNewPipe ends with false.
            string sDownLevelName;
            if (invert.Item2)
            {
                sDownLevelName = ColumnTypes.UpLevel;
            }
            else
            {
                sDownLevelName = "DwLevel";
            }

            newInOutNode.Add(sDownLevelName, invert.Item1);
            newInOutNode.Add(ColumnTypes.MaterialID, materialID);

            //Manning 2007
            index = 0;
            foreach (var str in frictionAttribs)
            {
                newInOutNode.Add(str, newAttrColl[index++]);
            }
            // Type and number columns are added only for positive values, so a -1 from the
            // friction helper leaves them out of the insert.
            if (fricTypeNoFirst > 0)
            {
                newInOutNode.Add(ColumnTypes.FricTypeNo, fricTypeNoFirst);
            }
            if (fricNoFirst > 0)
            {
                newInOutNode.Add(ColumnTypes.FricNo, fricNoFirst);
            }

            // Appends _Merged and keeps appending until no row has that MUID. Example: L12 becomes
            // L12_Merged, or L12_Merged_Merged if that already exists.
            var idx = table.CreateUniqueMuid();
            idx += "_Merged";
            while (table.IsMUIDExist(idx))
            {
                idx = idx + "_Merged";
            }

            // idx is passed by ref, so the call can change it. The old links are not removed here;
            // they are only added to _deleteSet.
            table.InsertByCommand(ref idx, dLocationList, newInOutNode, null, false, false);
        }

        /// <summary>
        /// for MIKE11 friction loss/  Manning  ; for URBAN design
        /// </summary>
        /// <returns></returns>
        private List<double> _SetFrictionLossToNewPipe(Dictionary<string, object> pipeList, List<string> attribs, out int fricTypeNoFirst, out int fricNoFirst)
        {
            // fricTypeNoFirst becomes the first positive FricTypeNo among the links, and the flag
            // stays true only while every later positive value matches it. Links with no type or a
            // non-positive type are ignored. Example: types 1, 0, 1 keep the flag true; types 1, 2
            // set it false.
            fricTypeNoFirst = -1;
            bool bUsePipewithLargestF = false;
            IMUTable dataPipe = DataTables.GetTable(msm_Link.MapInfoTableName);

            foreach (var kv in pipeList)
            {
                if (kv.Value.Equals(Layers.msm_Link))
                {
                    var fricTypeNo = dataPipe.GetInt(kv.Key, ColumnTypes.FricTypeNo);
                    if (fricTypeNo.HasValue && fricTypeNo > 0)
                    {
                        if (fricTypeNoFirst > 0)
                        {
                            if (fricTypeNo != fricTypeNoFirst)
                            {
                                bUsePipewithLargestF = false;
                            }
                        }
                        else
                        {
                            fricTypeNoFirst = (int)fricTypeNo;
                            bUsePipewithLargestF = true;
                        }
                    }
                }
            }

            // Mixed types, or no positive type at all, fall back to the FricTypeNo of the longest
            // link.
            if (!bUsePipewithLargestF)
            {

                fricTypeNoFirst = _FormulationofLongestPipe(pipeList, ColumnTypes.FricTypeNo);
            }
            // FricNo always comes from the longest link, whether or not the types agree.
            fricNoFirst = _FormulationofLongestPipe(pipeList, ColumnTypes.FricNo);

            List<double> mergedAttr;

            // With one shared friction type, the configured method combines the values; otherwise
            // method 2 takes the largest value of each column.
            if (bUsePipewithLargestF)
            {
                mergedAttr = _getPipeValueforNewPipe(pipeList, attribs, Param.mergeParam.mergeMethodFrictionLoss);
            }
            else
            {
                mergedAttr = _getPipeValueforNewPipe(pipeList, attribs, 2);

            }

            // Copies the merged values into a fresh list, one per attribute, in attribute order.
            int index = 0;
            List<double> newArr = new List<double>();
            foreach (var str in attribs)
            {
                newArr.Add(mergedAttr[index++]);
            }

            return newArr;
        }

        /// <summary>
        /// Gets the value of the given field of the longest pipe
        /// </summary>
        /// <param name="pipeList"></param>
        /// <param name="sField"></param>
        /// <returns></returns>
        public int _FormulationofLongestPipe(Dictionary<string, object> pipeList, string sField)
        {
            // Returns the field value of the longest link in pipeList, or -1 when there are no
            // links or that link lacks the value. The first link sets the baseline, and later ones
            // win only when strictly longer, so ties keep the earlier link.
            bool first = true;
            IMUTable dataPipe = DataTables.GetTable(msm_Link.MapInfoTableName);
            int result = -1;
            int ret = -1;
            double longest = 0;
            double? length = 0.0d;
            foreach (var kv in pipeList)
            {
                if (kv.Value.Equals(Layers.msm_Link))
                {
                    var tmpMuid = kv.Key;
                    int? fieldValue = dataPipe.GetInt(tmpMuid, sField);
                    // Read for every link, so ret can take it as soon as that link becomes the
                    // longest.
                    result = fieldValue.HasValue ? fieldValue.Value : -1;

                    // Length comes from the Length column, then from the geometry's length, and is
                    // 0 when neither exists.
                    length = dataPipe.GetDouble(tmpMuid, ColumnTypes.Length, true);
                    if (!length.HasValue)
                    {
                        var tl = _dataTables[msm_Link.MapInfoTableName];
                        var geom = ((IMUGeomTable)tl).GetGeometryEx(tmpMuid);
                        if (geom != null)
                        {
                            length = geom.Length;
                        }
                        else
                        {
                            length = 0.0d;
                        }
                    }

                    if (first)
                    {
                        longest = length.Value;
                        ret = result;
                        first = false;
                    }
                    else
                    {
                        if (longest.CompareTo(length) < 0)
                        {
                            longest = length.Value;
                            ret = result;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 获取最接近的pipe 的下游内底标高
        /// </summary>
        /// <param name="oldPipeList"></param>
        /// <returns></returns>
        private Tuple<double, bool> _SetInvertToNewPipe(Dictionary<string, object> oldPipeList)
        {
            // pipeList must hold at least two entries, in link, node, ..., node, link order:
            // secondNode is the first inner node and endNode the last one. With a single entry,
            // ElementAt throws ArgumentOutOfRangeException.
            var firstPipe = oldPipeList.First().Key;
            var lastPipe = oldPipeList.Last().Key;
            var secondNode = oldPipeList.ElementAt(1).Key;
            var endNode = oldPipeList.ElementAt(oldPipeList.Count - 2).Key;
            var isReverse = false;
            var dataPipe = DataTables.GetTable(msm_Link.MapInfoTableName);
            double? invert = 0.0d;
            bool isUpper = false;
            //经过调整的路线，检查和下一个管道的方向, 根据名称确认是否为顺次连接的目标节点
            if (dataPipe.GetString(firstPipe, ColumnTypes._ToNodeID) == secondNode)
            {
                isReverse = true;
            }

            // The second test in each branch overwrites the first. The result is therefore the
            // level at the far end of the link the chain drains through: DwLevel if that link
            // points outward, otherwise UpLevel.
            if (isReverse)
            {
                //逆向时
                if (dataPipe.GetString(firstPipe, ColumnTypes._ToNodeID) == secondNode)
                {
                    invert = dataPipe.GetDouble(firstPipe, ColumnTypes.UpLevel, true);
                    isUpper = true;
                }
                else
                {
                    invert = dataPipe.GetDouble(firstPipe, "DwLevel", true);
                    isUpper = true;
                }
                // Example: first link A→N1 and last link N2→B. A→N1 makes isReverse true, and N2→B
                // starts at endNode, so the last link's DwLevel at B is used.
                if (dataPipe.GetString(lastPipe, ColumnTypes._FromNodeID) == endNode)
                {
                    invert = dataPipe.GetDouble(lastPipe, "DwLevel", true);
                    isUpper = false;
                }
                else
                {
                    invert = dataPipe.GetDouble(lastPipe, ColumnTypes.UpLevel, true);
                    isUpper = false;
                }
            }
            else
            {
                //正向时
                if (dataPipe.GetString(firstPipe, ColumnTypes._ToNodeID) == endNode)
                {
                    invert = dataPipe.GetDouble(lastPipe, ColumnTypes.UpLevel, true);
                    isUpper = true;
                }
                else
                {
                    invert = dataPipe.GetDouble(lastPipe, "DwLevel", true);
                    isUpper = true;
                }
                // Here the first link leaves the chain, so its outer end is the outlet. A link
                // starting at secondNode points outward, and its DwLevel is taken.
                if (dataPipe.GetString(firstPipe, ColumnTypes._FromNodeID) == secondNode)
                {
                    invert = dataPipe.GetDouble(firstPipe, "DwLevel", true);
                    isUpper = false;
                }
                else
                {
                    invert = dataPipe.GetDouble(firstPipe, ColumnTypes.UpLevel, true);
                    isUpper = false;
                }
            }
            // A missing level is returned as NaN rather than failing on Value.
            if (!invert.HasValue)
            {
                invert = double.NaN;
            }
            return Tuple.Create<double, bool>(invert.Value, isUpper);

        }

        /// <summary>
        /// get the parameter of the current simplification method
        /// </summary>
        /// <returns></returns>
        protected SimplificationParameter GetParameter()
        {
            // Returns the sub-parameters for the active method, or null for any other method.
            // findReconnections reads MoveMethod from the result, so reconnection needs one of
            // these three methods.
            SimplificationParameter tmpParam = null;
            switch (Param.method)
            {
                case (int)MergeMethodEnum.ModifyLinkBySize:
                    {
                        tmpParam = Param.scrubParam;
                    }
                    break;

                case (int)MergeMethodEnum.ModifyLinkByModel:
                    {
                        tmpParam = Param.TrimParam;
                    }
                    break;

                case (int)MergeMethodEnum.MergeLinksByReducingNodeNumber:
                    {
                        tmpParam = Param.mergeParam;
                    }
                    break;

                default:
                    break;
            }
            return tmpParam;
        }

        /// <summary>
        /// get a numeric attribute of the pipe, NaN if missing
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="dbAttribute"></param>
        /// <returns></returns>
        public double getPipeSpecifiedValue(string pipe, string dbAttribute)
        {
            // Throws on a null MUID. CrsID is never read as a number and always yields NaN, as
            // does a missing value.
            if (pipe == null)
                throw new ArgumentNullException("pipe");

            if (dbAttribute.Equals(ColumnTypes.CrsID))
            {
                return double.NaN;
            }

            var dt = _dataTables[msm_Link.MapInfoTableName];
            var data = dt.GetDouble(pipe, dbAttribute, true);

            if (data.HasValue)
            {
                return data.Value;
            }
            else
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// get new pipe size/ cross section etc.
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="attrib"></param>
        /// <param name="mergeMethod"></param>
        /// <returns></returns>
        public List<double> _getPipeValueforNewPipe(Dictionary<string, object> pipes, List<string> attrib, int mergeMethod)
        {
            // Returns one value per attribute, in attrib order. Method 0 is the length-weighted
            // mean, 1 the minimum and 2 the maximum; any other method keeps the first link's
            // value. Example with lengths 10 and 30 and diameters 0.3 and 0.5: method 0 gives (3 +
            // 15) / 40 = 0.45, method 1 gives 0.3, method 2 gives 0.5.
            double tmp = 0.0d;
            double length = 0.0d;
            List<double> list = new List<double>();

            int index = 0;
            int cnt = 0;
            foreach (var attr in attrib)
            {
                // Each attribute starts as NaN, and the first link then sets it.
                list.Add(Double.NaN);
                bool bFirstpipe = true;
                //the i-th pipe
                foreach (var item in pipes)
                {
                    if (item.Value.Equals(Layers.msm_Link))
                    {
                        var muid = item.Key;
                        cnt++;

                        // Only method 0 needs lengths: the Length column is used first, otherwise
                        // the length computed from the geometry points.
                        if (mergeMethod == 0)
                        {
                            tmp = getPipeSpecifiedValue(item.Key, ColumnTypes.Length);
                            if (Double.IsNaN(tmp))
                            {
                                var geom = ((IMUGeomTable)_dataTables[msm_Link.MapInfoTableName]).GetGeometry(muid);
                                tmp = GeoAPIHelper.GetGeomLengthFromPoints(geom);
                            }
                        }
                        if (bFirstpipe)
                        {
                            bFirstpipe = false;

                            if (mergeMethod == 0)
                            {
                                list[index] = getPipeSpecifiedValue(muid, attr) * tmp;
                                // length restarts at the first link for each attribute, so every
                                // attribute divides by the same total.
                                length = tmp;
                            }
                            else
                            {
                                list[index] = getPipeSpecifiedValue(muid, attr);
                            }
                        }
                        else
                        {
                            if (mergeMethod == 0)
                            {
                                list[index] = list[index] + getPipeSpecifiedValue(muid, attr) * tmp;
                                length += tmp;
                            }
                            else
                            {
                                var data = 0.0d;
                                if (mergeMethod == 1)
                                {
                                    data = getPipeSpecifiedValue(muid, attr);
                                    var val = list[index];
                                    // NaN.CompareTo returns a negative value. For the minimum, a
                                    // NaN first value is therefore kept, while for the maximum
                                    // below a NaN is replaced by the next real value.
                                    if (val.CompareTo(data) > 0)
                                    {
                                        list[index] = data;
                                    }
                                }
                                else
                                {
                                    if (mergeMethod == 2)
                                    {
                                        data = getPipeSpecifiedValue(muid, attr);
                                        if (list[index].CompareTo(data) < 0)
                                        {
                                            list[index] = data;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //the size of cross section 
                if (cnt > 0)
                {
                    // CrsID is skipped because getPipeSpecifiedValue returns NaN for it, so its
                    // result stays NaN under every method.
                    if (!(attr.Equals(ColumnTypes.CrsID)))
                    {
                        if (mergeMethod == 0)
                        {
                            // A zero total length gives 0 instead of dividing by zero.
                            if (length == 0)
                            {
                                list[index] = 0.0d;
                            }
                            else
                            {
                                list[index] /= length;
                            }
                        }
                    }
                }
                index++;
            }
            return list;
        }
        /// <summary>
        /// convert hashset to dictionary
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private Dictionary<Layers, HashSet<string>> _conv2Dictionary(HashSet<Tuple<string, Layers>> list)
        {
            // Both keys exist even when empty, so callers can index either layer; entries of other
            // layers are dropped.
            var dict = new Dictionary<Layers, HashSet<string>>
            {
                { Layers.msm_Node, new HashSet<string>() },
                { Layers.msm_Link, new HashSet<string>() }
            };
            foreach (var item in list)
            {
                if (item.Item2 == Layers.msm_Link || item.Item2 == Layers.msm_Node)
                {
                    dict[item.Item2].Add(item.Item1);
                }
            }
            return dict;
        }

        private List<string> _getNodes(HashSet<Tuple<string, Layers>> list, bool toKeep)
        {
            // toKeep true returns every node in the table that is not marked for deletion, each
            // once; false returns the node MUIDs found in the set itself.
            List<string> retrieve = new List<string>();
            if (toKeep)
            {
                var muidList = new HashSet<string>(_dataTables[msm_Node.MapInfoTableName].GetMUIDs());
                foreach (var muid in muidList)
                {
                    if (!list.Contains(Tuple.Create<string, Layers>(muid, Layers.msm_Node)))
                    {
                        retrieve.Add(muid);
                    }
                }
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.Item2 == Layers.msm_Node)
                    {
                        retrieve.Add(item.Item1);
                    }
                }
            }
            return retrieve;
        }


        private List<string> _getLinks(HashSet<Tuple<string, Layers>> list, bool toKeep)
        {
            // Same as _getNodes, for links: toKeep true returns the kept links of the table, and
            // false returns the marked link MUIDs.
            List<string> retrieve = new List<string>();
            if (toKeep)
            {
                var muidList = new HashSet<string>(_dataTables[msm_Link.MapInfoTableName].GetMUIDs());
                foreach (var muid in muidList)
                {
                    if (!list.Contains(Tuple.Create<string, Layers>(muid, Layers.msm_Link)))
                    {
                        retrieve.Add(muid);
                    }
                }
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.Item2 == Layers.msm_Link)
                    {
                        retrieve.Add(item.Item1);
                    }
                }
            }
            return retrieve;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the MUID stays inside the quoted literal of the filters
            // below; A'1 becomes A''1, and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        private void reconnectCatchments(Dictionary<Layers, HashSet<string>> list, ref int upstream, ref int dwnstream)
        {
            // Each layer's set is passed to the search as its within-list, so the search walks
            // through that layer's removed features and stops at the first kept ones.
            foreach (var i in list)
            {
                var isNode = i.Key == Layers.msm_Node;
                foreach (var muid in i.Value)
                {
                    bool bExist;
                    switch (i.Key)
                    {
                        case Layers.msm_Node:
                            // Only features that some catchment connection refers to are searched.
                            bExist = _dataTables[msm_CatchCon.MapInfoTableName].GetMUIDsWhere(string.Format("NodeID = '{0}'", EscapeSqlValue(muid)), null, false).Count > 0;
                            break;
                        case Layers.msm_Link:
                            bExist = _dataTables[msm_CatchCon.MapInfoTableName].GetMUIDsWhere(string.Format("LinkID = '{0}'", EscapeSqlValue(muid)), null, false).Count > 0;
                            break;
                        default:
                            bExist = false;
                            break;
                    }
                    if (bExist)
                    {
                        // A result of 1 counts toward upstream and 2 toward downstream; 0 means no
                        // target was found and counts in neither.
                        var tmp = findReconnections(muid, isNode, i.Value);
                        if (tmp == 1)
                        {
                            upstream++;
                        }
                        else
                        {
                            if (tmp == 2)
                            {
                                dwnstream++;
                            }
                        }
                    }
                }
            }
        }

        private void reconnectLoads(Dictionary<Layers, HashSet<string>> list, ref int upstream, ref int dwnstream)
        {
            // Same as reconnectCatchments, but checked against load points, whose columns are
            // NodeId and LinkId.
            foreach (var i in list)
            {
                var isNode = i.Key == Layers.msm_Node;
                foreach (var muid in i.Value)
                {
                    bool bExist;
                    switch (i.Key)
                    {
                        case Layers.msm_Node:
                            bExist = _dataTables[msm_LoadPoint.MapInfoTableName].GetMUIDsWhere(string.Format("NodeId = '{0}'", EscapeSqlValue(muid)), null, false).Count > 0;
                            isNode = true;
                            break;
                        case Layers.msm_Link:
                            bExist = _dataTables[msm_LoadPoint.MapInfoTableName].GetMUIDsWhere(string.Format("LinkId = '{0}'", EscapeSqlValue(muid)), null, false).Count > 0;
                            isNode = false;
                            break;
                        default:
                            bExist = false;
                            break;
                    }
                    if (bExist)
                    {
                        var tmpReconnect = findReconnections(muid, isNode, i.Value);
                        if (tmpReconnect == 1)
                        {
                            upstream++;
                        }
                        else
                        {
                            if (tmpReconnect == 2)
                            {
                                dwnstream++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据计算出来的权重找到存留的节点
        /// </summary>
        /// <param name="muid">目标node名称</param>
        /// <param name="featureTypeNode">node还是link, true if node</param>
        /// <param name="withinList">将要删掉的要素名称列表</param>
        /// <returns></returns>
        private int findReconnections(string muid, bool featureTypeNode, HashSet<string> withinList)
        {
            bool bUpstream = false;
            string retFeature = null;
            bool bOutlet = false;
            double weight;
            // Direction comes from the active parameter's MoveMethod. The least-node-side and
            // downstream options both search downstream, the upstream option searches upstream,
            // and the nearest option searches both ways. Any other value leaves retFeature null,
            // so 0 is returned.
            switch (GetParameter().MoveMethod)
            {
                //先看从哪边出去节点比较少
                case (int)TransferNnodeFirstOption.TransferToTheLeastNodeSide:
                    findUltimateNodeByWeight(muid, featureTypeNode, withinList, 2, out retFeature, out weight, out bOutlet);
                    bUpstream = false;
                    break;
                //上游检查
                case (int)TransferNnodeFirstOption.TransferUpstream:
                    findUltimateNodeByWeight(muid, featureTypeNode, withinList, 1, out retFeature, out weight, out bOutlet);
                    bUpstream = true;
                    break;
                //下游检查
                case (int)TransferNnodeFirstOption.TransferDownstream:
                    findUltimateNodeByWeight(muid, featureTypeNode, withinList, 2, out retFeature, out weight, out bOutlet);
                    bUpstream = false;
                    break;
                //谁离得近谁
                case (int)TransferNnodeFirstOption.TransferToTheNearestDistance:
                    findUltimateNodeByWeight(muid, featureTypeNode, withinList, 1, out retFeature, out weight, out bOutlet);
                    var retFeatureDown = string.Empty;
                    double weightDown;
                    bool bOutletDown;
                    findUltimateNodeByWeight(muid, featureTypeNode, withinList, 2, out retFeatureDown, out weightDown, out bOutletDown);
                    // For the nearest option, a side that found nothing loses. When both sides
                    // found a target, upstream wins only with a strictly smaller summed length, so
                    // ties go downstream. Example: weights 12 up and 12 down choose downstream.
                    if (retFeature == null && retFeatureDown != null)
                    {
                        retFeature = retFeatureDown;
                        bOutlet = bOutletDown;
                        bUpstream = false;
                    }
                    else
                    {
                        if (retFeature != null && retFeatureDown == null)
                        {
                            bUpstream = true;
                        }
                        else
                        {
                            if (weight < weightDown)
                            {
                                bUpstream = true;
                            }
                            else
                            {
                                bUpstream = false;
                                retFeature = retFeatureDown;
                                bOutlet = bOutletDown;
                            }
                        }
                    }
                    break;
            }
            // A target that is an outlet node counts as no target. Only the first target for a
            // MUID is stored, but later calls still return the direction.
            if (retFeature != null && !bOutlet)
            {
                if (!_reconnNodes.ContainsKey(muid))
                {
                    _reconnNodes.Add(muid, retFeature);
                }
                return (bUpstream ? 1 : 2);
            }
            // With no usable target, the disconnected settings are copied from Param and 0 is
            // returned.
            _catchmentsBDisconnected = Param.CatchmentsBDisconnected;
            _loadsBDisconnected = Param.LoadsBDisconnected;
            return 0;
        }



        /// <summary>
        /// search upstream or downstream nodes of given node or link
        /// </summary>
        /// <param name="muid">muid of node or link</param>
        /// <param name="featureTypeNode">node -true, link -false</param>
        /// <param name="withinFeatures">within edit list</param>
        /// <param name="upstream">search upstream-1, downstream-2, both-3</param>
        /// <param name="retFeature">retFeature</param>
        /// <param name="theSumWeight">sum of weights to retFeature</param>
        /// <param name="bOutlet">bOutlet</param>
        private void findUltimateNodeByWeight(string muid, bool featureTypeNode, HashSet<string> withinFeatures, int upstream, out string retFeature, out double theSumWeight, out bool bOutlet)
        {
            double value = 0.0d;
            //get all nodes downstream from head node or pipe
            var endNodesWeights = new Hashtable();
            retFeature = null;
            theSumWeight = 0.0d;
            // minweight is the best candidate weight so far; it prunes any branch whose summed
            // length is already as large.
            double minweight = Single.MaxValue;
            bOutlet = false;

            var table = (IMUFromToNodesTable)_dataTables[msm_Link.MapInfoTableName];
            var nodeTable = _dataTables[msm_Node.MapInfoTableName];

            // Runs a depth-first search from muid, using a stack of (feature, summed length).
            // Features inside withinFeatures are walked through; the first features outside it
            // become candidates, each keyed by the smallest summed length seen.
            var visitSet = new HashSet<KeyValuePair<string, string>>();
            //栈用于搜索
            var stack = new Stack();

            //先放入初始node
            stack.Push(new Tuple<string, double>(muid, 0.0d));
            // visitSet holds (feature, predecessor) pairs, so a feature can be re-entered from a
            // different neighbour but the same step is never repeated.
            visitSet.Add(new KeyValuePair<string, string>(muid, null));
            while (stack.Count != 0)
            {
                //pick up first node
                var currentNode = (Tuple<string, double>)stack.Pop();
                Hashtable retWithEdge = null;
                // upstream is 1 for upstream, 2 for downstream and 3 for both ways; any other
                // value finds no neighbours, and the search ends at once.
                if (upstream == 1)
                {
                    retWithEdge = getUpstreamNodesWithEdge(currentNode.Item1, featureTypeNode);
                }
                else if (upstream == 2)
                {
                    retWithEdge = getDownstreamNodesWithEdge(currentNode.Item1, featureTypeNode);
                }
                else if (upstream == 3)
                {
                    retWithEdge = getNextNodesWithEdge(currentNode.Item1, featureTypeNode);
                }
                if ((retWithEdge == null) || (retWithEdge.Count == 0))
                {
                    continue;
                }

                var e = retWithEdge.GetEnumerator();
                while (e.MoveNext())
                {
                    // Keys are the neighbours and values the link crossed to reach them. For a
                    // link start, the neighbours are links, and the value is the link being left,
                    // whose length is added.
                    var retmuid = (string)e.Key;
                    var edge = (string)e.Value;
                    if (retmuid == null || edge == null)
                    {
                        continue;
                    }
                    // Lengths are cached per link across searches, so each link's length is read
                    // from the table only once.
                    if (linkLengths.ContainsKey(edge))
                    {
                        value = linkLengths[edge];
                    }
                    else
                    {
                        table.GetLength(edge, ref value);
                        linkLengths.Add(edge, value);
                    }
                    // With a null or empty list, every neighbour of the start becomes a candidate
                    // at its own link length.
                    if (withinFeatures == null || withinFeatures.Count == 0)
                    {
                        //if not in edit list, add the end of search
                        endNodesWeights.Add(retmuid, (currentNode.Item2 + value));
                    }
                    else
                    {
                        // Example: start N1 with withinFeatures {N2}. N1 to N2 over a link of
                        // length 10 pushes (N2, 10). N2 to N3 over a link of length 5 makes N3 a
                        // candidate at 15, which is returned with theSumWeight 15.
                        if (withinFeatures.Contains(retmuid))
                        {
                            //hashset adding return false if already exist
                            if (!visitSet.Contains(new KeyValuePair<string, string>(retmuid, currentNode.Item1)) && (currentNode.Item2 + value) < minweight)
                            {
                                var tuple = new Tuple<string, double>(retmuid, currentNode.Item2 + value);
                                stack.Push(tuple);
                                visitSet.Add(new KeyValuePair<string, string>(retmuid, currentNode.Item1));
                            }
                        }
                        else
                        {
                            try
                            {
                                // Keeps the smaller weight when a candidate is reached by several
                                // paths, and lowers minweight to match.
                                if (!endNodesWeights.ContainsKey(retmuid) || (double)endNodesWeights[retmuid] > currentNode.Item2 + value)
                                    endNodesWeights[retmuid] = currentNode.Item2 + value;
                                if (minweight > currentNode.Item2 + value)
                                {
                                    minweight = currentNode.Item2 + value;
                                }
                            }
                            catch (Exception e1)
                            {
                                Console.WriteLine(e1);
                            }
                        }
                    }
                }
            }
            // Picks the candidate with the smallest summed length. Among equal weights, the first
            // one in Hashtable order is kept, and that order is not fixed.
            var shortest = double.NaN;
            string theFirstNeighbor = null;
            ICollection valueColl = endNodesWeights.Keys;
            lock (valueColl.SyncRoot)
            {
                foreach (var nextnode in valueColl)
                {
                    if (nextnode == null)
                    {
                        continue;
                    }
                    value = (double)endNodesWeights[nextnode];
                    if (double.IsNaN(shortest))
                    {
                        shortest = value;
                        theFirstNeighbor = (string)nextnode;
                    }
                    else
                    {
                        if (value < shortest)
                        {
                            theFirstNeighbor = (string)nextnode;
                            shortest = value;
                        }
                    }
                }
            }
            //has reconnecting node
            if (theFirstNeighbor != null)
            {
                // The target's TypeNo is checked only when the search started from a node; type 3
                // marks it as an outlet, which findReconnections rejects.
                if (featureTypeNode)
                {
                    var typeno = nodeTable.GetInt(theFirstNeighbor, ColumnTypes.TypeNo);
                    if (typeno == 3)
                    {
                        bOutlet = true;
                    }
                }
                retFeature = theFirstNeighbor;
            }

            //set sum of weight of retFeature
            if (theFirstNeighbor != null)
            {
                // theSumWeight stays 0 when no candidate was found.
                theSumWeight = (double)endNodesWeights[theFirstNeighbor];
            }
        }

        /// <summary>
        /// get upstream nodes and edges
        /// </summary>
        /// <param name="muid">if featuretype is node, muid is for node; else for link </param>
        /// <param name="featureTypeNode">true for node, otherwise for link</param>
        /// <returns>key is for upstream muid; value is for edge relationship</returns>
        private Hashtable getUpstreamNodesWithEdge(string muid, bool featureTypeNode = true)
        {
            var endNodesWithEdge = new Hashtable();
            // Loads the node connection map on first use; it is kept for later lookups.
            if (netWorkLinks == null)
            {
                netWorkLinks = DataTables.DataSource.GetNetworkLinksFromNodes();
            }
            INetworkConnections result;
            if (featureTypeNode == false)
            {//for link

                // For a link, the upstream neighbours are the links entering its from node, each
                // paired with this link as the edge. The link must be in linkConnectionInfo, or
                // the lookup throws.
                var fromNode = (string)linkConnectionInfo[muid][0];
                netWorkLinks.TryGetValue(fromNode, out result);
                if (result != null)
                {
                    var upstreamFeatures = result.UpstreamFeatures;
                    if (upstreamFeatures != null)
                        for (int i = 0; i < upstreamFeatures.Count; i++)
                        {
                            if (this.linkConnectionInfo.ContainsKey(upstreamFeatures[i]))
                                if (!endNodesWithEdge.ContainsKey(upstreamFeatures[i]))
                                    endNodesWithEdge.Add(upstreamFeatures[i], muid);
                        }
                }
                return endNodesWithEdge;
            }
            // For a node, each upstream link whose to node is this node maps its from node to that
            // link; the first link found for a from node wins.
            netWorkLinks.TryGetValue(muid, out result);
            if (result != null)
            {
                var upstreamFeatures = result.UpstreamFeatures;
                if (upstreamFeatures != null)
                    for (int i = 0; i < upstreamFeatures.Count; i++)
                    {
                        var item = upstreamFeatures[i];
                        if (linkConnectionInfo.ContainsKey(item))
                        {
                            var retMuid = (string)linkConnectionInfo[item][0];
                            var endMuid = (string)linkConnectionInfo[item][1];

                            if (endMuid.Equals(muid))
                            {

                                if (!string.IsNullOrEmpty(retMuid) && !endNodesWithEdge.ContainsKey(retMuid))
                                {
                                    endNodesWithEdge.Add(retMuid, item);
                                }
                            }
                        }
                    }
            }
            return endNodesWithEdge;
        }

        Hashtable getNextNodesWithEdge(string muid, bool featureTypeNode)
        {
            // Combines both directions. For a link: links entering its from node and links leaving
            // its to node. For a node: the far ends of its outgoing and incoming links. A
            // neighbour reached twice keeps its first entry, which is upstream for links and
            // downstream for nodes.
            var endNodesWithEdge = new Hashtable();
            if (netWorkLinks == null)
            {
                netWorkLinks = DataTables.DataSource.GetNetworkLinksFromNodes();
            }
            INetworkConnections result;
            if (featureTypeNode == false)
            {
                //for link
                var fromNode = (string)linkConnectionInfo[muid][0];
                netWorkLinks.TryGetValue(fromNode, out result);


                if (result != null)
                {
                    var upstreamFeatures = result.UpstreamFeatures;
                    if (upstreamFeatures != null)
                        for (int i = 0; i < upstreamFeatures.Count; i++)
                        {
                            if (this.linkConnectionInfo.ContainsKey(upstreamFeatures[i]))
                                if (!endNodesWithEdge.ContainsKey(upstreamFeatures[i]))
                                    endNodesWithEdge.Add(upstreamFeatures[i], muid);
                        }
                }

                // The link's to node supplies the downstream links, added after the upstream ones
                // so existing keys are kept.
                var toNode = (string)linkConnectionInfo[muid][1];
                netWorkLinks.TryGetValue(toNode, out result);


                if (result != null)
                {
                    var downstreamFeatures = result.DownstreamFeatures;
                    try
                    {
                        if (downstreamFeatures != null)
                            for (int i = 0; i < downstreamFeatures.Count; i++)
                            {
                                if (this.linkConnectionInfo.ContainsKey(downstreamFeatures[i]))
                                    if (!endNodesWithEdge.ContainsKey(downstreamFeatures[i]))
                                        endNodesWithEdge.Add(downstreamFeatures[i], muid);
                            }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }

                return endNodesWithEdge;
            }
            netWorkLinks.TryGetValue(muid, out result);

            if (result != null)
            {
                var downstreamFeatures = result.DownstreamFeatures;
                if (downstreamFeatures != null)
                    for (int i = 0; i < downstreamFeatures.Count; i++)
                    {
                        var item = downstreamFeatures[i];
                        if (this.linkConnectionInfo.ContainsKey(item))
                        {
                            var retMuid = (string)linkConnectionInfo[item][0];
                            var endMuid = (string)linkConnectionInfo[item][1];

                            if (retMuid.Equals(muid))
                            {
                                if (endMuid != null && !endNodesWithEdge.ContainsKey(endMuid))
                                {
                                    endNodesWithEdge.Add(endMuid, item);
                                }
                            }
                        }
                    }

                var upstreamFeatures = result.UpstreamFeatures;
                if (upstreamFeatures != null)
                    for (int i = 0; i < upstreamFeatures.Count; i++)
                    {
                        var item = upstreamFeatures[i];
                        if (this.linkConnectionInfo.ContainsKey(item))
                        {
                            var retMuid = (string)linkConnectionInfo[item][0];
                            var endMuid = (string)linkConnectionInfo[item][1];

                            if (endMuid.Equals(muid))
                            {
                                if (retMuid != null && !endNodesWithEdge.ContainsKey(retMuid))
                                {
                                    endNodesWithEdge.Add(retMuid, item);
                                }
                            }
                        }
                    }
            }
            return endNodesWithEdge;
        }

        /// <summary>
        /// 得到node或者pipe下游的node，根据featureTypeNode进行判断是否是node还是link
        /// </summary>
        /// <param name="muid"></param>
        /// <param name="featureTypeNode">node-true, link-false</param>
        /// <returns></returns>
        Hashtable getDownstreamNodesWithEdge(string muid, bool featureTypeNode)
        {
            var endNodesWithEdge = new Hashtable();
            if (netWorkLinks == null)
            {
                netWorkLinks = DataTables.DataSource.GetNetworkLinksFromNodes();
            }
            INetworkConnections result;
            if (featureTypeNode == false)
            {//for link 
                //get tonode
                var toNode = (string)linkConnectionInfo[muid][1];

                netWorkLinks.TryGetValue(toNode, out result);
                if (result != null)
                {
                    var downstreamFeatures = result.DownstreamFeatures;
                    if (downstreamFeatures != null)
                        for (int i = 0; i < downstreamFeatures.Count; i++)
                        {
                            if (this.linkConnectionInfo.ContainsKey(downstreamFeatures[i]))
                                if (!endNodesWithEdge.ContainsKey(downstreamFeatures[i]))
                                    endNodesWithEdge.Add(downstreamFeatures[i], muid);
                        }
                }
                return endNodesWithEdge;
            }
            // For a node, each downstream link starting at this node maps its to node to that
            // link; the from node is compared ordinally.
            netWorkLinks.TryGetValue(muid, out result);
            if (result != null)
            {
                var downstreamFeatures = result.DownstreamFeatures;
                if (downstreamFeatures != null)
                    for (int i = 0; i < downstreamFeatures.Count; i++)
                    {
                        var item = downstreamFeatures[i];
                        if (this.linkConnectionInfo.ContainsKey(item))
                        {
                            var retMuid = (string)linkConnectionInfo[item][0];
                            var endMuid = (string)linkConnectionInfo[item][1];
                            if (string.Equals(retMuid, muid, StringComparison.Ordinal))
                            {
                                if (endMuid != null && !endNodesWithEdge.ContainsKey(endMuid))
                                {
                                    endNodesWithEdge.Add(endMuid, item);
                                }
                            }
                        }
                    }
            }
            return endNodesWithEdge;
        }

        /// <summary>
        /// Points every catchment connection that refers to fromNode at oldNode instead, in the
        /// NodeID or LinkID column chosen by type. Nothing happens when the table returns null.
        /// </summary>
        public void reconnectCatchment(string fromNode, string oldNode, Layers type)
        {
            IMUTable t = _dataTables[msm_CatchCon.MapInfoTableName];
            var colName = type == Layers.msm_Node ? "NodeID" : "LinkID";
            List<string> muids = t.GetMUIDs(colName, fromNode);
            if (muids == null)
            {
                return;
            }
            foreach (var muid in muids)
            {
                t.SetValueByCommand(muid, colName, oldNode);
            }
        }

        /// <summary>
        /// Points every load point that refers to fromNode at oldNode instead, in the NodeId or
        /// LinkId column chosen by type. Nothing happens when the table returns null.
        /// </summary>
        public void reconnectLoad(string fromNode, string oldNode, Layers type)
        {
            IMUTable t = _dataTables[msm_LoadPoint.MapInfoTableName];
            var colName = type == Layers.msm_Node ? "NodeId" : "LinkId";
            List<string> muids = t.GetMUIDs(colName, fromNode);
            if (muids == null)
            {
                return;
            }
            foreach (var muid in muids)
            {
                t.SetValueByCommand(muid, colName, oldNode);
            }
        }
    }
}
