/*
 * Finds chains of similar consecutive pipes inside an interest area that can be merged into one,
 * and reports them as groups. doMerge loads link attributes, node invert levels and link
 * geometries once, marks key nodes and boundary pipes, then walks outward from every key node and
 * every boundary pipe with the recursive findMergePipeByKeyNode. The walk collects pipe and node
 * ids into _currBuffer while consecutive pipes pass CheckPipeCondition and isSimilar, and
 * addCurrToGlobal moves each finished chain of at least three entries into _globalBuffer, which
 * becomes mergeGroup. _treatedBuffer is shared across all walks so no pipe is collected twice, and
 * Param.mergeParam.SmallestValues holds running minimums for the current chain until each flush
 * clears them. The similarity checks also record per-node feature values (size, slope, invert,
 * friction, material, angle) on Param.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Tables;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.ToolCommon;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    /// <summary>
    /// Tool for merging pipes
    /// </summary>
    public class Merger : BaseTool
    {
        #region Private class attributes

        /// <summary>
        /// _currBuffer is a Dictionary that stores the pipes that share the same
        /// startNode. At the end, when there are no more connected lines
        /// the pipes stored at each Dictionary are between two key nodes. 
        /// </summary>
        private Dictionary<string, object> _currBuffer;

        /// <summary>
        /// _globalBuffer is a 2 dimensional ArrayList where the first dimension
        /// represents the list of Dictionaries which store only the list of
        /// pipes to be merged
        /// </summary>
        private IList _globalBuffer;

        /// <summary>
        /// List of nodes that are in the defined interest area
        /// </summary>
        private HashSet<string> _interestNodes;

        /// <summary>
        /// List of links that are in the defined interest area
        /// </summary>
        private HashSet<string> _interestPipes;

        /// <summary>
        /// All pipes found to be key pipes, i.e. having two different key nodes
        /// </summary>
        private IList<string> _keyLineList;

        /// <summary>
        /// * All nodes found to be key nodes, e.g. upstream nodes, downstream nodes or open ends
        /// </summary>
        private HashSet<string> _keyNodeList;

        /// <summary>
        /// _mergedPipesCount is used to indicate how many pipes are going to be merged
        /// 
        /// </summary>
        private int _mergedPipesCount;

        /// <summary>
        /// _treatedBuffer stores the list of pipes and nodes that have been processed before
        /// </summary>
        private Hashtable _treatedBuffer;

        /// <summary>
        /// Workitem container to support event binding
        /// </summary>
        private WorkItem _workItem;

        /// <summary>
        /// Node attributes keyed by node id, loaded in doMerge in the order TypeNo, InvertLevel;
        /// calculateSlope reads index 1 as the node invert level.
        /// </summary>
        private Dictionary<string, List<object>> _allNodeData;
        /// <summary>
        /// Link attributes keyed by link id, with indices following the linkFields list in doMerge
        /// (for example 0 TypeNo, 3 Length, 4 Diameter, 8 UpLevel, 16 MaterialID); every Data[n]
        /// lookup in the checks relies on that order.
        /// </summary>
        private Dictionary<string, List<object>> _allLinkData;
        /// <summary>
        /// Link geometries keyed by link id, read by calculateSlope through
        /// GeoAPIHelper.GetLengthFromWKB when a pipe has no stored length.
        /// </summary>
        private Dictionary<string, byte[]> _allLinkGeom;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currNetworkName">Name stating for which network to run the Merger</param>
        public Merger(string currNetworkName)
            : base(currNetworkName)
        {
        }

        /// <summary>
        /// Overriding method
        /// </summary>
        /// <param name="param"></param>
        /// <param name="workItem"></param>
        protected override void DoAction(SimplificationParameters param, WorkItem workItem)
        {
            // Stored before doMerge runs, because doMerge fires its progress events through
            // _workItem.EventTopics.
            _workItem = workItem;
            doMerge(param);
        }

        /// <summary>
        /// Based on networkLinks HashTable all keyNodes will be found and added to _keyNodeList
        /// and also put into SimplificationParameters storage
        /// </summary>
        private void AddNodesToTable()
        {
            // Rebuilt on every run and filled both here and on Param, so the walks and the merge
            // checks see the same key nodes.
            _keyNodeList = new HashSet<string>();

            foreach (var nodeLmuid in _interestNodes)
            {
                // Empty ids are skipped so they never become key nodes.
                if (nodeLmuid == "")
                    continue;

                var downstreamLinks = GetNodeDownstreamLinks(nodeLmuid);
                var upstreamLinks = GetNodeUpstreamLinks(nodeLmuid);
                var countDownLinks = downstreamLinks.Count;
                var countUpLinks = upstreamLinks.Count;

                // If there is only one upstream link and one downlink, this can be a node where two pipes have different properties
                if (countDownLinks == 1 && countUpLinks == 1)
                {
                    // A pass-through node stays a merge candidate only when both of its pipes are
                    // inside the interest area; if either pipe lies outside, the node ends a chain
                    // and becomes a key node.
                    if (!IsPipeInArea(downstreamLinks[0]) || !IsPipeInArea(upstreamLinks[0]))
                    {
                        _keyNodeList.Add(nodeLmuid);
                        Param.AddKeyNode(nodeLmuid);
                    }
                    // Pass-through nodes never reach the rule below, so a node with one inflow and
                    // one outflow, both inside the area, is not a key node.
                    continue;
                }

                // These are the key nodes, since they connect different link types
                if (countDownLinks + countUpLinks != 0)
                {
                    // Any other node with at least one link is a key node: dead ends with a single
                    // link, and nodes with two or more links on one side; isolated nodes with no
                    // links are left out.
                    _keyNodeList.Add(nodeLmuid);
                    Param.AddKeyNode(nodeLmuid);
                }
            }
        }

        private bool IsPipeInArea(string lmuid)
        {
            // Membership test against the interest-area link set loaded in doMerge; it is the same
            // test as pipeInInterest.
            return _interestPipes.Contains(lmuid);
        }

        /// <summary>
        /// Based on networkLinks HashTable, all keyPipes will be found and added to _keyLineList
        /// </summary>
        private void AddPipesToTable()
        {
            // Reset on each run; the list stays empty when there is no interest link.
            _keyLineList = new List<string>();
            if (_interestPipes == null || _interestPipes.Count < 1)
                return;

            foreach (var lmuid in _interestPipes)
            {
                // linkConnectionInfo holds each link's upstream node at index 0 and downstream
                // node at index 1, and either may be null for an open end.
                var upNode = (string)linkConnectionInfo[lmuid][0];
                var downNode = (string)linkConnectionInfo[lmuid][1];

                try
                {
                    // A pipe becomes a key line when exactly one end is null, or exactly one end
                    // lies in the interest node set, so it crosses the edge of the area; a pipe
                    // from an outside node to an inside node qualifies, while one with both ends
                    // inside does not.
                    if ((upNode == null && downNode != null) || (upNode != null && downNode == null)
                        || (nodeInInterest(upNode) && !nodeInInterest(downNode)) || (!nodeInInterest(upNode) && nodeInInterest(downNode)))
                        _keyLineList.Add(lmuid);
                }
                catch (Exception ex)
                {
                    // An error for one pipe is written to the console and the loop continues with
                    // the next pipe.
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// perform the merge in the Map
        /// </summary>
        /// <param name="param"></param>
        protected override void doMerge(SimplificationParameters param)
        {
            // Without a map view nothing is computed and mergeGroup is left as it was.
            if (MapViewAccessor == null)
                return;

            // Indicate starting
            _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl start", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);

            // Get interest links
            _interestPipes = new HashSet<string>(getInterestArea(Layers.Links));

            // Prepare link data
            var linkFields = new List<string>(new[] { "TypeNo", "FricNo", "FricTypeNo", "Length", "Diameter", "Height", "Width", "CrsID", "UpLevel", "DwLevel", "Manning", "Rough", "HWCoef", "ManBott", "ManTop", "ManExp", "MaterialID" });
            _allLinkData = DataTables["msm_Link"].GetMuidAndFieldsWhereOrder(linkFields, null, null, true);
            _allLinkGeom = DataTables.DataSource.GetMuidGeometriesWhereAndOrdered("msm_Link", null, null, true, null);

            // Update status
            _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl pct", false, TraceEventType.Information, 5, 100), null, PublicationScope.Global);

            // Get interest nodes
            _interestNodes = new HashSet<string>(getInterestArea(Layers.Nodes));

            // Prepare node data
            var nodeFields = new List<string>(new[] { "TypeNo", "InvertLevel" });
            _allNodeData = DataTables["msm_Node"].GetMuidAndFieldsWhereOrder(nodeFields, null, null, true);

            // Update status
            _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl pct", false, TraceEventType.Information, 10, 100), null, PublicationScope.Global);

            // Key nodes must be found before the walks, because findMergePipeByKeyNode stops a
            // chain at any node in _keyNodeList.
            AddNodesToTable();
            // Key lines are the second set of walk starts, used after all key-node walks have run.
            AddPipesToTable();

            // Hands the interest node set to the caller through the parameter object.
            param.TmpObject = _interestNodes;
            // Fresh buffers for each run; _treatedBuffer is shared by every walk below, so a pipe
            // or node collected into one chain is not collected again.
            _globalBuffer = new ArrayList();
            _treatedBuffer = new Hashtable();

            int counter = 0;
            // Progress is reported about 60 times (90 in preview mode) across both loops; for
            // example 450 key nodes and 150 key lines outside preview give 600 / 60 = 10, so a
            // step event fires on items 0, 10, 20 and so on, and factor is at least 1 for small
            // networks.
            int factor = Math.Max((_keyNodeList.Count + _keyLineList.Count) / (_bPreviewMode ? 90 : 60), 1);
            // First find the merge pipes when key nodes are the start nodes
            foreach (string keyNodeLmuid in _keyNodeList)
            {
                // counter is not reset between the two loops, so the step rhythm carries on across
                // them.
                if (counter++ % factor == 0)
                {
                    _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl step", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
                }

                // Passing no start pipe makes the walk try every link at the key node as the first
                // pipe of a chain.
                findMergePipeByKeyNode(keyNodeLmuid, null);

                // Whatever the walk left in _currBuffer is flushed; addCurrToGlobal keeps it only
                // if it holds at least three entries.
                if (_currBuffer.Count > 0)
                {
                    addCurrToGlobal();
                }
            }

            _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl step", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
            
            // Then find the pipes which both sides are key nodes
            foreach (string keyLineLmuid in _keyLineList)
            {
                if (counter++ % factor == 0)
                {
                    _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl step", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
                }

                // Starts a walk at a boundary pipe, so chains that begin at the edge of the
                // interest area also get a start.
                findMergePipeByKeyPipe(null, keyLineLmuid);

                if (_currBuffer.Count > 0)
                {
                    addCurrToGlobal();
                }
            }

            // The walk methods create a new buffer when this is null, so the next run starts with
            // an empty one.
            _currBuffer = null;

            // Counts and, in preview mode, highlights the grouped pipes and nodes before the
            // groups are published as mergeGroup.
            selectTobeMergedPipes(_globalBuffer);
            mergeGroup = _globalBuffer;
        }

        /// <summary>
        /// get merged pipes count
        /// </summary>
        /// <returns></returns>
        public int GetMergedPipesCount()
        {
            // Set by selectTobeMergedPipes, so it is 0 before the first doMerge and holds the last
            // run's count afterwards.
            return _mergedPipesCount;
        }

        /// <summary>
        /// After the preview or when there is no preview, the connected pipes are inspected
        /// </summary>
        /// <param name="list"></param>
        private void selectTobeMergedPipes(IList list)
        {
            List<string> mergedPipeList = new List<string>();
            List<string> mergedNodeList = new List<string>();

            // Reset on each call so the count reflects only the groups passed in.
            _mergedPipesCount = 0;
            if (list != null && list.Count > 0)
            {
                foreach (Dictionary<string, object> currDic in list)
                {
                    foreach (KeyValuePair<string, object> kvp in currDic)
                    {
                        // Each chain dictionary tags its ids with Layers.Nodes or Layers.Links;
                        // only link entries are counted, so a chain of pipe, node, pipe adds 2.
                        if (kvp.Value.Equals(Layers.Nodes))
                        {
                            mergedNodeList.Add(kvp.Key);
                            continue;
                        }
                        if (kvp.Value.Equals(Layers.Links))
                        {
                            mergedPipeList.Add(kvp.Key);
                            _mergedPipesCount = _mergedPipesCount + 1;
                        }
                    }
                }
            }

            // Highlighting happens only in preview mode; otherwise the lists are built just for
            // the count.
            if (MapViewAccessor != null && _bPreviewMode)
            {
                MapViewAccessor.Highlight("msm_Link", mergedPipeList, false);
                MapViewAccessor.Highlight("msm_Node", mergedNodeList, true);
            }
        }

        /// <summary>
        /// check the node
        /// </summary>
        /// <param name="muidNode"></param>
        /// <returns></returns>
        private bool checkNode(string muidNode)
        {
            // True for any non-empty id; used to stop walks at missing end nodes.
            return !(String.IsNullOrEmpty(muidNode));
        }

        /// <summary> 
        /// method that returns a bool if a given node is in the interest area or not
        /// </summary>
        /// <param name="muid"></param>
        /// <returns></returns>
        private bool nodeInInterest(string muid)
        {
            // HashSet.Contains returns false for null, so open pipe ends count as outside the
            // area.
            return _interestNodes.Contains(muid);
        }

        private bool pipeInInterest(string muid)
        {
            // Links outside this set are never collected and end the current chain in
            // findMergePipeByKeyNode.
            return _interestPipes.Contains(muid);
        }

        /// <summary>
        /// check the condition of the pipe.
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="nextPipe"></param>
        /// <returns></returns>
        private bool CheckPipeCondition(msm_NetworkLink pipe, msm_NetworkLink nextPipe)
        {
            // When Param.useNetworkType is set, the pair must also pass checkNetworkType before
            // any attribute is compared.
            if (Param.useNetworkType && !checkNetworkType(pipe, nextPipe))
            {
                return false;
            }

            var mouseSimilar = false;
            // getTypeNo returns -1 for a DBNull type, 1 for every EPNET pipe, and column 0
            // (TypeNo) for SWMM and MOUSE.
            var type1 = getTypeNo(pipe.Data);
            var type2 = getTypeNo(nextPipe.Data);

            // Ensure the same type
            if (type1 != type2 || type1 == -1 || type2 == -1)
            {
                //add the connected node to the list but they are not similar
                Param.AddKeyNode(NetworkUtil.GetConnectedNode(pipe, nextPipe));
                // The node joining two pipes of different or unknown type is registered as a key
                // node on Param, and the pair is not similar.
                return mouseSimilar;
            }

            // Switch by Calculation option
            switch (Param.system)
            {
                // Only the MOUSE option can produce a match; SWMM and EPNET leave mouseSimilar
                // false, so no pipes merge for those systems.
                case SimplificationParameters.MOUSE:
                    // Switch by pipe type
                    switch (type1)
                    {
                        // Types 1, 4 and 5 are compared by diameter, type 2 by cross-section id,
                        // and type 3 by both width and height; any other type number leaves the
                        // pair dissimilar.
                        case 1:
                        case 4:
                        case 5:
                            mouseSimilar = isSimilar(pipe, nextPipe, "MOUSE", new String[] { "Diameter" });
                            break;
                        case 2:
                            mouseSimilar = isSimilar(pipe, nextPipe, "MOUSE", new String[] { "CrsID" });
                            break;
                        case 3:
                            mouseSimilar = isSimilar(pipe, nextPipe, "MOUSE", new String[] { "Width", "Height" });
                            break;
                    }
                    break;
                case SimplificationParameters.SWMM: break;
                case SimplificationParameters.EPNET: break;
            }

            return mouseSimilar;
        }

        /// <summary>
        /// add the CurrentBuffer to GlobalBuffer list
        /// </summary>
        private void addCurrToGlobal()
        {
            // A chain needs at least three entries, the smallest being pipe, node, pipe, to be
            // kept; a single collected pipe or an empty buffer is discarded.
            if (_currBuffer != null && _currBuffer.Count >= 3)
            {
                _globalBuffer.Add(_currBuffer);
                foreach (var kvp in _currBuffer)
                {
                    if (!String.IsNullOrEmpty(kvp.Key))
                    {
                        // Every id in a kept chain, pipe and node alike, is reported to Param as
                        // removed.
                        Param.AddRemovedNode(kvp.Key);
                    }
                }
            }

            // A new dictionary is always created, so the one just stored in _globalBuffer is not
            // changed by later walks.
            _currBuffer = new Dictionary<string, object>();

            // The running minimums in SmallestValues belong to one chain, so they are cleared
            // whenever a chain ends, whether it was kept or not.
            Param.mergeParam.ResetSmallestValues();
        }

        /// <summary>
        /// find the pipes to be merged
        /// </summary>
        /// <param name="startNode">the node to start with</param>
        /// <param name="startPipe">the pipe to start with</param>
        protected void findMergePipeByKeyNode(string startNode, string startPipe)
        {
            Trace.WriteLine(startNode + "   " + startPipe);

            // Created lazily; it is null on the first call of a run and after doMerge clears it.
            if (_currBuffer == null)
                _currBuffer = new Dictionary<string, object>();

            // Links on both sides of the node are searched, so the walk follows a chain both along
            // and against the flow direction.
            var linkDownstreamList = GetNodeDownstreamLinks(startNode);
            linkDownstreamList.AddRange(GetNodeUpstreamLinks(startNode));

            // if already have a startPipe, but startNode indicates the end
            // then the currBuffer will be added into global buffer,
            if (startPipe != null)
            {
                // A chain that has already started ends here when the node is missing, is a dead
                // end with a single link, is a key node, lies outside the interest area, or has an
                // empty id; the buffer is then flushed as one chain.
                if (startNode == null || linkDownstreamList.Count == 1 || _keyNodeList.Contains(startNode)
                    || !nodeInInterest(startNode) || !checkNode(startNode))
                {
                    addCurrToGlobal();
                    return;
                }
            }

            foreach (string lmuid in linkDownstreamList)
            {
                // Links outside the area end the current chain; links already collected are
                // skipped, including the pipe the walk just came through once it has been
                // collected.
                if (!pipeInInterest(lmuid) || _treatedBuffer.Contains(lmuid))
                {
                    // Only an outside link flushes; an already treated link is skipped without
                    // closing the chain.
                    if (!_treatedBuffer.Contains(lmuid))
                        addCurrToGlobal();

                    continue;
                }


                var upNode = (string)linkConnectionInfo[lmuid][0];
                var downNode = (string)linkConnectionInfo[lmuid][1];
                // With no start pipe, pipe2 gets null ids, data and geometry; it is only used
                // below when a start pipe exists.
                var upNode2 = string.IsNullOrEmpty(startPipe) ? null : (string)linkConnectionInfo[startPipe][0];
                var downNode2 = string.IsNullOrEmpty(startPipe) ? null : (string)linkConnectionInfo[startPipe][1];
                // pipe1 is the link being examined and pipe2 the link the walk arrived through;
                // node data stays null for open ends.
                var pipe1 = new msm_NetworkLink
                {
                    FromNodeID = upNode,
                    ToNodeID = downNode,
                    Geometry = _allLinkGeom[lmuid],
                    Data = _allLinkData[lmuid],
                    fromNode = string.IsNullOrEmpty(upNode) ? null : _allNodeData[upNode],
                    toNode = string.IsNullOrEmpty(downNode) ? null : _allNodeData[downNode]
                };
                var pipe2 = new msm_NetworkLink
                {
                    FromNodeID = upNode2,
                    ToNodeID = downNode2,
                    Geometry = string.IsNullOrEmpty(startPipe) ? null : _allLinkGeom[startPipe],
                    Data = string.IsNullOrEmpty(startPipe) ? null : _allLinkData[startPipe],
                    fromNode = string.IsNullOrEmpty(upNode2) ? null : _allNodeData[upNode2],
                    toNode = string.IsNullOrEmpty(downNode2) ? null : _allNodeData[downNode2]
                };

                // if currently don't have a startPipe,
                if (startPipe == null)
                {
                    // From a key node the walk steps to the far end of each link; if that end is
                    // missing or is itself a key node, the link lies alone between key nodes and
                    // nothing is collected.
                    var otherNode = startNode == upNode ? downNode : upNode;

                    // other node == null means, the startnode is at the end of the pipe
                    // then the while loop to find pipes will stop
                    if (otherNode == null || _keyNodeList.Contains(otherNode))
                    {
                        addCurrToGlobal();
                    }
                    else
                    {
                        // The first pipe is not added yet; it enters the buffer only once it
                        // proves similar to the next pipe.
                        findMergePipeByKeyNode(otherNode, lmuid);
                    }
                }
                else
                {
                    // if current pipe is not startPipe
                    if (startPipe != lmuid)
                    {
                        // The previous pipe (pipe2) is compared with the current one (pipe1);
                        // CheckPipeCondition applies the type test and the enabled similarity
                        // criteria.
                        if (CheckPipeCondition(pipe2, pipe1))
                        {
                            // The previous pipe and the joining node are added only when the chain
                            // starts; later steps add only the new pipe, so pipes A, B, C joined
                            // by nodes n1, n2 end up as A, n1, B, n2, C.
                            if (!_currBuffer.ContainsKey(startPipe))
                            {
                                _currBuffer.Add(startPipe, Layers.Links);
                                _treatedBuffer.Add(startPipe, Layers.Links);
                            }

                            //add startPipe and startnode into buffer
                            if (!_currBuffer.ContainsKey(startNode))
                            {
                                _currBuffer.Add(startNode, Layers.Nodes);
                                _treatedBuffer.Add(startNode, Layers.Nodes);
                            }
                            _currBuffer.Add(lmuid, Layers.Links);
                            _treatedBuffer.Add(lmuid, Layers.Links);
                        }
                        else
                        {
                            // A dissimilar pair ends the current chain here.
                            addCurrToGlobal();
                        }

                        // The walk continues past the current pipe whether or not it matched, so a
                        // dissimilar pipe becomes the start pipe of a fresh chain on the next
                        // call.
                        string otherNode = upNode == startNode ? downNode : upNode;

                        // Recursion depth grows with the length of the chain being followed.
                        if (otherNode != null)
                            findMergePipeByKeyNode(otherNode, lmuid);
                    }
                }
            }
        }

        /// <summary>
        /// find the key lines (lines of which both sides are key nodes)
        /// </summary>
        /// <param name="startNode"></param>
        /// <param name="lmuid"></param>
        protected void findMergePipeByKeyPipe(string startNode, string lmuid)
        {
            if (_currBuffer == null)
                _currBuffer = new Dictionary<string, object>();

            // A boundary pipe outside the area or already collected by an earlier walk starts
            // nothing, and the buffer is flushed.
            if (!pipeInInterest(lmuid) || _treatedBuffer.Contains(lmuid))
            {
                addCurrToGlobal();

                return;
            }

            var upNode = (string)linkConnectionInfo[lmuid][0];
            var downNode = (string)linkConnectionInfo[lmuid][1];
            // The walk continues from the upstream end when it is inside the area, otherwise from
            // the downstream end; for a pipe whose upstream node lies outside, the inside
            // downstream node is chosen.
            var nextNode = upNode;

            if (nextNode == null || !nodeInInterest(nextNode))
            {
                nextNode = downNode;
            }

            // The boundary pipe is collected up front, unlike walks from key nodes where the first
            // pipe waits for a similar neighbour.
            _currBuffer.Add(lmuid, Layers.Links);
            _treatedBuffer.Add(lmuid, Layers.Links);

            if (checkNode(nextNode))
            {
                // The pipe is passed as start pipe, so the next node's stop rules and pairwise
                // checks apply from here on.
                findMergePipeByKeyNode(nextNode, lmuid);
                return;
            }

            // With no usable next node the buffer holds only this pipe and the flush discards it.
            addCurrToGlobal();
        }

        #region private auxiliary functions

        /// <summary>
        /// get the type infomation in the pipe[0]
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        protected int getTypeNo(List<object> pipe)
        {
            if (pipe == null)
                throw new ArgumentNullException("pipe");

            object typeObj = null;

            // EPNET pipes are all treated as type 1, so the type test never separates them.
            if (Param.system == SimplificationParameters.EPNET)
                return 1;
            if (Param.system == SimplificationParameters.SWMM)
                typeObj = pipe[0];
            if(Param.system == SimplificationParameters.MOUSE)
                typeObj = pipe[0];

            // DBNull gives -1, which every caller treats as an unknown type that blocks merging;
            // for a system other than SWMM, MOUSE or EPNET, typeObj stays null and Convert.ToInt32
            // yields 0.
            return !DBNull.Value.Equals(typeObj) ? Convert.ToInt32(typeObj) : -1;
        }

        /// <summary>
        /// check the size
        /// </summary>
        /// <param name="oFirstPipe"></param>
        /// <param name="oNextPipe"></param>
        /// <returns></returns>
        private bool CheckSize(object oFirstPipe, object oNextPipe)
        {
            // Delegates the tolerance test to ToolUtil.compareFloatObject with the similarSizeDif
            // setting from Param.mergeParam.
            return ToolUtil.compareFloatObject(oFirstPipe, oNextPipe, Param.mergeParam.similarSizeDif);
        }

        /// <summary>
        /// check the size
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <returns></returns>
        private bool CheckSize(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, String dbAttribute)
        {
            object valueFirst = null;
            object valueNext = null;
            // Column indices follow linkFields in doMerge: 4 Diameter, 5 Height, 6 Width, 7 CrsID.
            if (dbAttribute.Equals("Diameter"))
            {
                valueFirst = firstPipe.Data[4];
                valueNext = nextPipe.Data[4];
            }
            if (dbAttribute.Equals("Height"))
            {
                valueFirst = firstPipe.Data[5];
                valueNext = nextPipe.Data[5];
            }
            if (dbAttribute.Equals("Width"))
            {
                valueFirst = firstPipe.Data[6];
                valueNext = nextPipe.Data[6];
            }
            if (dbAttribute.Equals("CrsID"))
            {
                valueFirst = firstPipe.Data[7];
                valueNext = nextPipe.Data[7];
                // Cross-section ids compare as trimmed strings; a non-string or null first value
                // fails, and no size feature is recorded for this attribute.
                string strValueFirst = valueFirst as string;
                if (strValueFirst != null && strValueFirst.Trim().Equals((valueNext as string)?.Trim()))
                    return true;
                else
                    return false;
            }

            bool bReturn;

            double valueF = 0, valueN = 0;
            // Once a chain has a smallest value for this attribute, the next pipe is judged
            // against that minimum rather than only its neighbour, so a chain that keeps growing
            // slowly is measured from its smallest member.
            if (Param.mergeParam.SmallestValues.ContainsKey(dbAttribute))
            {
                CheckSize(valueFirst, Param.mergeParam.SmallestValues[dbAttribute]);
                bReturn = CheckSize(Param.mergeParam.SmallestValues[dbAttribute], valueNext);

                // A DBNull next value leaves the minimum unchanged, and valueF and valueN stay 0,
                // so the difference recorded below is NaN.
                if (valueNext != DBNull.Value)
                {
                    // update the smallest value

                    valueF = (float)Convert.ToDecimal(valueNext);
                    // The comparison runs on float-rounded values, and a smaller next value
                    // replaces the stored minimum.
                    valueN = (float)Convert.ToDecimal(Param.mergeParam.SmallestValues[dbAttribute]);
                    if (valueF < valueN)
                    {
                        Param.mergeParam.SmallestValues.Remove(dbAttribute);
                        Param.mergeParam.SmallestValues[dbAttribute] = valueF;
                    }
                }
            }
            else
            {
                // The first pair of a chain needs both values; DBNull on either side fails the
                // size test without recording anything.
                if (valueFirst == DBNull.Value || valueNext == DBNull.Value)
                    return false;

                // The smaller of the two seeds the chain minimum; for example diameters 0.3 and
                // 0.4 store 0.3.
                valueF = (double)Convert.ToDecimal(valueFirst);
                valueN = (double)Convert.ToDecimal(valueNext);
                if (valueF < valueN)
                    Param.mergeParam.SmallestValues[dbAttribute] = valueF;
                else
                    Param.mergeParam.SmallestValues[dbAttribute] = valueN;

                bReturn = CheckSize(valueFirst, valueNext);
            }

            // save the size value to table Feature
            string connectedNode = NetworkUtil.GetConnectedNode(firstPipe, nextPipe);
            // get significance = difference / smaller value)
            double smaller = valueF < valueN ? valueF : valueN;
            // Significance is the relative difference to the smaller value: 0.3 and 0.4 give 0.1 /
            // 0.3 = 0.333, which is recorded for the node joining the two pipes.
            double difference = Math.Abs((valueF - valueN) / smaller);

            Param.AddFeatureSize(connectedNode, difference);

            return bReturn;
        }

        /// <summary>
        /// check the slope percentage
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <param name="network"></param>
        /// <returns></returns>
        private bool CheckSlopePercentage(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, string network)
        {
            try
            {
                // Slopes come from calculateSlope as percent drops and are negative for pipes that
                // rise.
                double valueF = calculateSlope(firstPipe, network);
                double valueN = calculateSlope(nextPipe, network);

                double percentage = 0;
                // If either slope is zero the ratio has no finite base: a positive sum gives
                // +infinity, a negative sum -infinity, and two zero slopes give 0.
                if (valueF * valueN == 0)
                {
                    if (valueF + valueN > 0)
                       percentage = double.PositiveInfinity;
                    else if (valueF + valueN < 0)
                        percentage = double.NegativeInfinity;
                    else if(valueF + valueN == 0)
                        percentage = 0;
                }
                else
                    percentage = Math.Abs(valueF - valueN) / Math.Min(Math.Abs(valueF),Math.Abs(valueN));
                
                // The sign is dropped, so a result of -infinity also fails the test below.
                percentage = Math.Abs(percentage);

                // The setting is in percent while percentage is a fraction: slopes 2.0 and 2.5
                // give 0.5 / 2.0 = 0.25, which passes when SimilarSlopePercentageDiff is 25 or
                // more; an infinite result always fails.
                bool bReturn = percentage <= Param.mergeParam.SimilarSlopePercentageDiff / 100.0f;

                //update the smallest value
                if (Param.mergeParam.SmallestValues.ContainsKey("slope_percentage"))
                {
                    // Keeps the smallest percentage seen in the current chain under the key
                    // slope_percentage; addCurrToGlobal clears it when the chain ends.
                    double value = Convert.ToDouble(Param.mergeParam.SmallestValues["slope_percentage"]);
                    if (percentage < value)
                    {
                        Param.mergeParam.SmallestValues.Remove("slope_percentage");
                        Param.mergeParam.SmallestValues.Add("slope_percentage", percentage);
                    }
                }
                else
                    Param.mergeParam.SmallestValues["slope_percentage"] = percentage;

                return bReturn;
            }
            catch (DivideByZeroException e)
            {
                Trace.WriteLine(e.Message + " " + e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// check the slope
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <returns></returns>
        private bool checkSlope(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, string network)
        {
            try
            {
                double valueF = calculateSlope(firstPipe, network);
                double valueN = calculateSlope(nextPipe, network);
                // The tolerance test is delegated to ToolUtil.compareFloatValues with
                // similarSlopeDif; the feature recorded below is the plain absolute difference,
                // for example 0.4 for slopes 1.2 and 0.8.
                bool boolSlope = ToolUtil.compareFloatValues(valueF, valueN, Param.mergeParam.similarSlopeDif);

                //update the smallest value
                if (Param.mergeParam.SmallestValues.ContainsKey("slope"))
                {
                    // The running minimum under slope holds the smallest signed slope of the
                    // current chain.
                    double comValue = Convert.ToDouble(Param.mergeParam.SmallestValues["slope"]);
                    double minValue = valueF < valueN ? valueF : valueN;
                    if (minValue < comValue)
                    {
                        Param.mergeParam.SmallestValues.Remove("slope");
                        Param.mergeParam.SmallestValues.Add("slope", minValue);
                    }
                }
                else
                {
                    if (valueF < valueN)
                        Param.mergeParam.SmallestValues["slope"] = valueF;
                    else
                        Param.mergeParam.SmallestValues["slope"] = valueN;
                }

                // save the slope value to table Feature
                Param.AddFeatureSlope(NetworkUtil.GetConnectedNode(firstPipe, nextPipe),Math.Abs(valueF - valueN));

                return boolSlope;
            }
            catch (DivideByZeroException e)
            {
                Trace.WriteLine(e.Message + " " + e.StackTrace);
            }
            catch (Exception e)
            {
                // Any failure, including one raised in calculateSlope, is traced and the pair
                // counts as dissimilar.
                Trace.WriteLine(e.Message + " " + e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// check the pipe invert level
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <returns></returns>
        private bool checkPipeInvertLevel(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, string network)
        {
            bool invertDif;

            // Columns 8 and 9 are the pipe's UpLevel and DwLevel from linkFields; levels that are
            // not defined stay 0.0 in the comparison below.
            double? upLevelP1 = (double?)firstPipe.Data[8];
            double? downLevelP1 = (double?)firstPipe.Data[9];

            double? upLevelP2 = (double?)nextPipe.Data[8];
            double? downLevelP2 = (double?)nextPipe.Data[9];

            double upInvert = 0.0, downInvert = 0.0;

            // The levels compared are the two inverts meeting at the shared node: when the first
            // pipe flows into the next, its downstream level against the next pipe's upstream
            // level; when the next flows into the first, the first's upstream level against the
            // next's downstream level.
            if (firstPipe.ToNodeID == nextPipe.FromNodeID)
            {
                if (ToolUtil.IsDefined(downLevelP1)) downInvert = (double)downLevelP1;
                if (ToolUtil.IsDefined(upLevelP2)) upInvert = (double)upLevelP2;
            }
            else if (nextPipe.ToNodeID == firstPipe.FromNodeID)
            {
                if (ToolUtil.IsDefined(upLevelP1)) upInvert = (double)upLevelP1;
                if (ToolUtil.IsDefined(downLevelP2)) downInvert = (double)downLevelP2;
            }
            else if (firstPipe.ToNodeID == nextPipe.FromNodeID)
            {
                if (ToolUtil.IsDefined(downLevelP1)) downInvert = (double)downLevelP1;
                if (ToolUtil.IsDefined(downLevelP2)) upInvert = (double)downLevelP2;
            }
            else if (firstPipe.FromNodeID == nextPipe.FromNodeID)
            {
                if (ToolUtil.IsDefined(upLevelP1)) upInvert = (double)upLevelP1;
                if (ToolUtil.IsDefined(upLevelP2)) downInvert = (double)upLevelP2;
            }

            // Delegated to ToolUtil.compareFloatSubDif with the similarPipeInvertLevelDif setting.
            invertDif = ToolUtil.compareFloatSubDif(downInvert, upInvert, Param.mergeParam.similarPipeInvertLevelDif);

            var connectedNode = NetworkUtil.GetConnectedNode(firstPipe, nextPipe);
            // Records the invert gap at the joining node; for example a downstream level of 10.25
            // and an upstream level of 10.10 give 0.15.
            Param.AddFeatureInvert(connectedNode, Math.Abs(downInvert - upInvert));

            return invertDif;
        }

        /// <summary>
        /// check the friction loss
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <returns></returns>
        private bool checkFrictionLoss(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, string network)
        {
            bool friction;

            double valueF = double.NaN;
            double valueN = double.NaN;

            // Column 1 is FricNo from linkFields; a null value becomes 0, and both pipes must
            // carry the same FricNo.
            int firstPipeType = ((int?)firstPipe.Data[1]).GetValueOrDefault();
            int nextPipeType = ((int?)nextPipe.Data[1]).GetValueOrDefault();

            if (firstPipeType != nextPipeType || firstPipeType == -1 || nextPipeType == -1)
                return false;

            if (2 == firstPipeType)
            {
                // For FricNo 2, column 2 (FricTypeNo) picks the coefficient: 1 or 2 on both pipes
                // compares Manning (column 10), 3 compares Rough (11), 4 compares HWCoef (12);
                // mixed choices leave both values NaN.
                int firstQFlow = (int)firstPipe.Data[2];
                int nextQFlow = (int)nextPipe.Data[2];
                if ((1 == firstQFlow || 2 == firstQFlow) && (1 == nextQFlow || 2 == nextQFlow))
                {
                    valueF = ((double?)firstPipe.Data[10]).GetValueOrDefault();
                    valueN = ((double?)nextPipe.Data[10]).GetValueOrDefault();
                }
                else if (3 == firstQFlow && 3 == nextQFlow)
                {
                    valueF = ((double?)firstPipe.Data[11]).GetValueOrDefault();
                    valueN = ((double?)nextPipe.Data[11]).GetValueOrDefault();
                }
                else if (4 == firstQFlow && 4 == nextQFlow)
                {
                    valueF = ((double?)firstPipe.Data[12]).GetValueOrDefault();
                    valueN = ((double?)nextPipe.Data[12]).GetValueOrDefault();
                }
            }
            else if (3 == firstPipeType)
            {
                // For FricNo 3, ManBott, ManTop and ManExp (columns 13 to 15) must each pass the
                // tolerance, and the largest relative difference of the three is recorded.
                valueF = ((double?)firstPipe.Data[13]).GetValueOrDefault();
                valueN = ((double?)nextPipe.Data[13]).GetValueOrDefault();

                // Example: ManBott values 0.012 and 0.015 give 0.003 / 0.012 = 0.25 as the first
                // candidate for difMax.
                double difMax = Math.Abs((valueF - valueN) / (valueF < valueN ? valueF : valueN));
                friction = ToolUtil.compareFloatValue(valueF, valueN, Param.mergeParam.similarFrictionLossDif);

                valueF = ((double?)firstPipe.Data[14]).GetValueOrDefault();
                valueN = ((double?)nextPipe.Data[14]).GetValueOrDefault();

                double dif;
                dif = Math.Abs((valueF - valueN) / (valueF < valueN ? valueF : valueN));
                if (dif > difMax)
                    difMax = dif;

                friction &= ToolUtil.compareFloatValue(valueF, valueN, Param.mergeParam.similarFrictionLossDif);

                valueF = ((double?)firstPipe.Data[15]).GetValueOrDefault();
                valueN = ((double?)nextPipe.Data[15]).GetValueOrDefault();

                dif = Math.Abs((valueF - valueN) / (valueF < valueN ? valueF : valueN));
                if (dif > difMax)
                    difMax = dif;

                friction &= ToolUtil.compareFloatValue(valueF, valueN, Param.mergeParam.similarFrictionLossDif);

                Param.AddFeatureFriction(NetworkUtil.GetConnectedNode(firstPipe, nextPipe), difMax);

                return friction;
            }
            else if (1 == firstPipeType)
            {
                // For FricNo 1, a Manning value is looked up from each pipe's MaterialID (column
                // 16); a failed lookup makes the pair dissimilar.
                string matFirst = (string)firstPipe.Data[16];
                string matNext = (string)nextPipe.Data[16];
                try
                {
                    valueF = DbToolUtil.GetManningByMaterial(DataTables, matFirst);
                    valueN = DbToolUtil.GetManningByMaterial(DataTables, matNext);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message + " " + e.StackTrace);
                    return false;
                }

            }

            // Other FricNo values, including 0 from a null, reach here with both values still NaN.
            friction = ToolUtil.compareFloatValue(valueF, valueN, Param.mergeParam.similarFrictionLossDif);

            double smaller = valueF < valueN ? valueF : valueN;
            // The recorded significance is the relative difference to the smaller value, as in
            // CheckSize.
            double difference = Math.Abs((valueF - valueN) / (smaller));

            Param.AddFeatureFriction(NetworkUtil.GetConnectedNode(firstPipe, nextPipe), difference);

            return friction;
        }

        /// <summary>
        /// compare if r1 and r2 are similar (with certain deviation)
        /// </summary>
        /// <param name="size1"></param>
        /// <param name="size2"></param>
        /// <param name="dif"></param>
        /// <returns></returns>
        public static bool compareFloatValue(float size1, float size2, float dif)
        {
            // NaN on either side never matches; two zeros always match, which avoids dividing by a
            // zero smaller value.
            if (Single.IsNaN(size1) || Single.IsNaN(size2))
                return false;

            if (size1 == 0 && size2 == 0)
                return true;

            float dv = 0;

            float smaller = size1 < size2 ? size1 : size2;
            // Relative difference to the smaller of the two values.
            dv = Math.Abs((size1 - size2) / smaller);

            // to eliminate float serialize point error
            dv = (int)(dv * 1000);
            // Both sides are truncated to thousandths before comparing: 2 and 2.5 give 0.5 / 2 =
            // 0.25, i.e. 250, which passes with dif 0.25 (250) but fails with dif 0.2499 (249).
            if ((int)(dif * 1000) >= dv)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// check friction
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <returns></returns>
        private bool checkFriction(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, string network)
        {
            bool friction = false;
            
            float valueF = 0;
            float valueN = 0;

            // save the friction value to table Feature
            string connectedNode = NetworkUtil.GetConnectedNode(firstPipe, nextPipe);
            // get significance = difference / smaller value)
            float smaller = valueF < valueN ? valueF : valueN;
            float difference = Math.Abs((valueF - valueN) / (smaller));

            Param.AddFeatureFriction(connectedNode, difference);

            return friction;
        }

        /// <summary>
        /// check the material
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <param name="network"></param>
        /// <returns></returns>
        private bool checkMaterial(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, string network)
        {
            bool material = false;
            try
            {
                //get the Material
                string valueF = (string)firstPipe.Data[16];
                string valueN = (string)nextPipe.Data[16];
                // Materials match when their trimmed strings are equal; a null material on either
                // pipe throws and is caught below as dissimilar.
                if (valueF.Trim().Equals(valueN.Trim()))
                    material = true;

                // save the material value to table Feature
                string connectedNode = NetworkUtil.GetConnectedNode(firstPipe, nextPipe);
                // The result is stored as the text True or False for the joining node.
                Param.addFeatureMaterial(connectedNode,""+material);
 
                return material;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message + " " + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// check the similarity of the 2 pipes
        /// </summary>
        /// <param name="firstPipe"></param>
        /// <param name="nextPipe"></param>
        /// <param name="network"></param>
        /// <param name="checkProcess"></param>
        /// <returns></returns>
        private bool isSimilar(msm_NetworkLink firstPipe, msm_NetworkLink nextPipe, String network, String[] checkProcess)
        {
            bool similar = false;

            //to ensure internal downstream, not downstream, 
            if (firstPipe.FromNodeID == nextPipe.FromNodeID)
            {
                // Two pipes leaving the same node form a branch, not a chain: the shared node
                // becomes a key node and the pair is not merged.
                Param.AddKeyNode(firstPipe.FromNodeID);
                return false;
            }
            if (firstPipe.ToNodeID == nextPipe.ToNodeID)
            {
                // Likewise two pipes entering the same node mark that node as a key node.
                Param.AddKeyNode(firstPipe.ToNodeID);
                return false;
            }

            // Two pipes joining the same pair of nodes in opposite directions form a loop and are
            // not merged.
            if (firstPipe.FromNodeID == nextPipe.ToNodeID && firstPipe.ToNodeID == nextPipe.FromNodeID)
                return false;

            //to ensure that two links  have the same type
            int type1 = getTypeNo(firstPipe.Data);
            int type2 = getTypeNo(nextPipe.Data);

            // The type test is repeated here; a mismatch returns false without marking a key node.
            if (type1 != type2 || type1 == -1 || type2 == -1)
                return similar;

            //check size
            bool flag = true;
            // Every attribute in checkProcess must pass; the loop stops at the first failure, so
            // later attributes record no size feature. With similarSize off, size does not limit
            // the result.
            if (Param.mergeParam.similarSize)
            {
                foreach (string sSize in checkProcess)
                {
                    if (!CheckSize(firstPipe, nextPipe, sSize))
                    {
                        flag = false;
                        break;
                    }
                }
            }
            // assign it to similar 
            similar = flag;

            //check slope
            if (Param.mergeParam.similarSlope)
            {
                // The absolute slope test applies only when at least one pipe is nearly flat, at
                // or below SlopeLowLimit in magnitude.
                double valueF = calculateSlope(firstPipe, network);
                double valueN = calculateSlope(nextPipe, network);

                if (Math.Abs(valueF) <= Param.mergeParam.SlopeLowLimit || Math.Abs(valueN) <= Param.mergeParam.SlopeLowLimit)
                {
                    bool bReturn = checkSlope(firstPipe, nextPipe, network);
                    // Each later check still runs after similar has become false, so every enabled
                    // criterion records its feature value for the joining node.
                    similar = similar ? bReturn : false;
                }
            }

            //check slope percentage
            if (Param.mergeParam.SimilarSlopePercentage)
            {
                double valueF = calculateSlope(firstPipe, network);
                double valueN = calculateSlope(nextPipe, network);

                // The relative slope test applies only when at least one pipe is steep, at or
                // above SlopeHighLimit; a pair can fall under both slope tests, either one, or
                // neither.
                if (Math.Abs(valueF) >= Param.mergeParam.SlopeHighLimit || Math.Abs(valueN) >= Param.mergeParam.SlopeHighLimit)
                {
                    bool slope = CheckSlopePercentage(firstPipe, nextPipe, network);
                    similar = similar ? slope : false;
                }
            }

            //check invertLevel
            if (Param.mergeParam.similarPipeInvertIevel)
            {
                bool bReturn = checkPipeInvertLevel(firstPipe, nextPipe, network);
                similar = similar ? bReturn : false;
            }

            //check friction loss
            if (Param.mergeParam.similarFrictionLoss)
            {
                bool bReturn = checkFrictionLoss(firstPipe, nextPipe, network);
                similar = similar ? bReturn : false;
            }

            //check Material
            if (Param.mergeParam.sameMaterial)
            {
                bool material = checkMaterial(firstPipe, nextPipe, network);
                similar = similar ? material : false;
            }

            //chech directions
            if (Param.mergeParam.SimilarPipeDirection)
            {
                // The magnitude from computeAngle is subtracted from 180: a result of 170 gives
                // 10, which passes when SimilarPipeDirectionDiff is at least 10.
                double angle = Math.Abs(NetworkUtil.computeAngle(firstPipe, nextPipe));
                angle = 180.0 - angle;
                if (angle > 180)
                    angle = 360.0 - angle;

                // save the angle value to table Feature
                string connectedNode = NetworkUtil.GetConnectedNode(firstPipe, nextPipe);
                // The angle is recorded for the joining node whether or not it passes.
                Param.AddFeatureAngle(connectedNode, (float)angle);

                bool similarDirection = angle <= Param.mergeParam.SimilarPipeDirectionDiff;
                similar = similar ? similarDirection : false;
            }

            return similar;
        }

        #region compute slope
        /// <summary>
        /// Returns the drop from the upstream to the downstream end as a percentage of length,
        /// positive when the pipe falls.
        /// </summary>
        private double calculateSlope(msm_NetworkLink pipe, string network)
        {
            double percentdrop = 0;
            // Node column 1 is InvertLevel, used as a fallback when the pipe's own level is
            // missing; open pipe ends have no fallback.
            double? upNodeLevelDB = pipe.fromNode == null ? null : (double?)pipe.fromNode[1];
            double? downNodeLevelDB = pipe.toNode == null ? null : (double?)pipe.toNode[1];
            // Columns 8, 9 and 3 are UpLevel, DwLevel and Length from linkFields.
            double? upLevelP = (double?)pipe.Data[8];
            double? downLevelP = (double?)pipe.Data[9];
            double? pipeLen = (double?)pipe.Data[3];

            double length = double.NaN, upLevel = double.NaN, downLevel = double.NaN;
            if (ToolUtil.IsDefined(upLevelP)) upLevel = (double)upLevelP;
            if (ToolUtil.IsDefined(downLevelP)) downLevel = (double)downLevelP;
            if (ToolUtil.IsDefined(pipeLen)) length = (double)pipeLen;

            try
            {
                if (Double.IsNaN(upLevel) && ToolUtil.IsDefined(upNodeLevelDB)) upLevel = (double)upNodeLevelDB;
                if (Double.IsNaN(downLevel) && ToolUtil.IsDefined(downNodeLevelDB)) downLevel = (double)downNodeLevelDB;
                // A missing stored length is taken from the pipe's geometry through
                // GeoAPIHelper.GetLengthFromWKB.
                if (Double.IsNaN(length)) length = GeoAPIHelper.GetLengthFromWKB(pipe.Geometry);

                // Example: levels 10.5 and 10.0 over a length of 50 give 100 * 0.5 / 50 = 1.0; any
                // missing value or a length of 0 or less leaves the result 0.
                if (!(double.IsNaN(upLevel) || double.IsNaN(downLevel) || double.IsNaN(length)) && length > 0)
                    percentdrop = 100.0 * (upLevel - downLevel) / length;
            }
            catch (DivideByZeroException e)
            {
                // Divide-by-zero errors are passed to the caller; any other failure is ignored and
                // the slope stays 0.
                throw e;
            }
            catch (Exception)
            {
            }

            return percentdrop;
        }
        #endregion


        private bool checkNetworkType(msm_NetworkLink pipe, msm_NetworkLink nextPipe)
        {
            return false;
        }

        #endregion
    }
}
