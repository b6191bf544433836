/*
 * Finds network elements to drop during scrubbing within the current area of interest, and queues
 * each one in DeleteSet as an (id, layer) tuple. The elements are unlinked nodes, plus pipes that
 * are short dead ends, too narrow, or unlinked. DoAction is the entry point: it stores the work
 * item, picks the progress budget in _nodeProgressMax, runs the node pass, and then runs the pipe
 * pass. The pipe pass also queues end nodes that are left with no links. In preview mode each pass
 * highlights its picks on the map, and both passes fire ToolsProgressEvent through the stored work
 * item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Amelia.SharedComponents;
using Constants = LANNOLOR.Amelia.SharedComponents.Constants;


namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  /// <summary>
  /// Scrubbing
  /// </summary>
  public class Scrubber : BaseTool
  {
    /// <summary>
    /// Set only in DoAction; both find methods fire progress through it, so calling them before
    /// DoAction throws NullReferenceException.
    /// </summary>
    private WorkItem _workItem;
    /// <summary>
    /// Progress ticks given to the node pass; the pipe pass uses what is left of 60, or 90 in
    /// preview. Example: pipes enabled, not preview, gives 25 here and 35 for pipes; with node
    /// removal off, DoAction sets 0 and pipes get all 60.
    /// </summary>
    private int _nodeProgressMax = 100;


    /// <summary>
    /// constructor
    /// </summary>
    public Scrubber(string currNetworkName)
      : base(currNetworkName)
    {
    }

    protected IList<string> findUnlinkedNodes(Constants.Layers layerID)
    {
      IList<string> nodes = getInterestArea(layerID);

      long i = 0;
      var nodeset = new List<string>();
      // Fires progress every progressStep nodes. Example: 1000 nodes with a budget of 25 gives a
      // step of 40. Max(…,1) keeps the modulo from dividing by zero when there are fewer nodes
      // than ticks.
      var progressStep = Math.Max(nodes.Count / _nodeProgressMax, 1);
      foreach (string node in nodes)
      {
        if (i++ % progressStep == 0)
          _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl step", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
        if (Param.scrubParam.removeUnlinkedNodes)
        {
          try
          {
            // A node is unlinked when netWorkLinks has no entry for it; a failing lookup is traced
            // and that node is skipped.
            if (!netWorkLinks.ContainsKey(node))
            {
              nodeset.Add(node);
              DeleteSet.Add(new Tuple<string, Constants.Layers>(node, layerID));
            }
          }
          catch (Exception ex)
          {
            Trace.WriteLine(ex.Message + " " + ex.StackTrace);
          }
        }
      }
      if (_bPreviewMode)
      {
        MapViewAccessor.Highlight("msm_Node", nodeset, true);
      }
      return nodeset;
    }

    protected int findPipesByCondition(SimplificationParameters param)
    {
      long i = 0;

      if (param == null)
      {
        throw new ArgumentNullException("param");
      }
      if (DeleteSet == null)
      {
        throw new ArgumentNullException("deleteSet");
      }

      IList<string> pipes = getInterestArea(Constants.Layers.LINK);
      if (pipes == null)
      {
        return 0;
      }

      // pipes
      float scrubLength = param.scrubParam.pipeLength;
      float scrubPipeDiameter = param.scrubParam.pipeDiameter;
      var pipeset = new HashSet<string>();
      var nodeset = new HashSet<string>();
      var nodesHashtable = new Hashtable();
      int catches = 0;
      // Example: preview with pipe removal gives 90 - 35 = 55 ticks, so 1100 pipes fire every 20th
      // pipe.
      int progressStep = Math.Max(pipes.Count / ((_bPreviewMode ? 90 : 60) - _nodeProgressMax), 1);

      // One batch query fetches TypeNo (index 0) and Diameter (index 1) for every pipe in the
      // area, in the order of fieldNames; pipes missing from the result are skipped below.
      var whereClause = DataTables["msm_Link"].BuildWhereInContent("MUID", pipes, false);
      var fieldNames = new List<string>() { "TypeNo", "Diameter" };
      var pipesFromFields = DataTables["msm_Link"].GetMuidAndFieldsWhereOrder(fieldNames, whereClause, null, true);

      foreach (var pipeId in pipes)
      {
        if (i++ % progressStep == 0)
          _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl step", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
        if (string.IsNullOrEmpty(pipeId) || !pipesFromFields.ContainsKey(pipeId)) continue;
        if (nodeset.Contains(pipeId)) continue;
        // linkConnectionInfo holds each link's from node at index 0 and to node at index 1.
        var fromNodeId = (string)linkConnectionInfo[pipeId][0];
        var toNodeId = (string)linkConnectionInfo[pipeId][1];
        var typeNo = (int)pipesFromFields[pipeId][0];
        if (param.useNetworkType && !checkNetworkType(typeNo))
        {
          continue;
        }
        // The short dead-end rule never applies to EPNET networks; checkEndPipe can still keep the
        // pipe when its dead-end node has a protected type.
        if (param.scrubParam.removeDeadEndPipesLessThan && isDeadEndPipe(fromNodeId, toNodeId) && param.system != SimplificationParameters.EPNET)
        {
          var thisLinkRow = DataTables["msm_Link"].GetMURow(pipeId) as IMUFromToNodesRow;
          var pipeLength = thisLinkRow.Length;
          if (pipeLength < scrubLength)
          {
            if (checkEndPipe(fromNodeId, toNodeId))
            {
              pipeset.Add(pipeId);
              DeleteSet.Add(new Tuple<string, Constants.Layers>(pipeId, Constants.Layers.LINK));
              catches++;
              // Passing the shared nodesHashtable lets link counts fall as more pipes on the same
              // node are removed.
              addNodesOfPipeToRemove(fromNodeId, toNodeId, nodesHashtable, nodeset);
            }
          }
        }
        if (param.scrubParam.removePipesDiameterLessThan)
        {
          // A pipe already picked by an earlier rule is skipped so catches counts it once; a null
          // diameter never matches.
          if (!pipeset.Contains(pipeId) && pipesFromFields[pipeId][1] != null)
          {
            var pipeDiameter = (double)pipesFromFields[pipeId][1];
            if (pipeDiameter < scrubPipeDiameter)
            {
              pipeset.Add(pipeId);
              DeleteSet.Add(new Tuple<string, Constants.Layers>(pipeId, Constants.Layers.LINK));
              catches++;
              addNodesOfPipeToRemove(fromNodeId, toNodeId, nodesHashtable, nodeset);
            }
          }
        }
        if (param.scrubParam.removeUnlinkedPipes && !pipeset.Contains(pipeId))
        {
          if (isUnlinkedPipe(fromNodeId, toNodeId))
          {
            pipeset.Add(pipeId);
            DeleteSet.Add(new Tuple<string, Constants.Layers>(pipeId, Constants.Layers.LINK));
            catches++;
            addNodesOfPipeToRemove(fromNodeId, toNodeId, nodesHashtable, nodeset);
          }
        }
      }

      if (_bPreviewMode)
      {
        MapViewAccessor.Highlight("msm_Link", new List<string>(pipeset), true);
        MapViewAccessor.Highlight("msm_Node", new List<string>(nodeset), true);
      }

      // Counts pipes only; the nodes queued by addNodesOfPipeToRemove are not included.
      return catches;
    }

    /// <summary>
    /// Returns whichever end has exactly one link, checking the from node first, or empty when both
    /// ends have more. Example: from 3 links, to 1 link returns toNodeId. A zero count throws, and
    /// nothing in this class catches it on this path.
    /// </summary>
    private string getDeadEndofPipe(string fromNodeId, string toNodeId)
    {
      long nodeLinkCount = GetNodeConnectedLinkCount(fromNodeId);
      if (nodeLinkCount == 0)
      {
        throw new InvalidDataException("The node is a unlinked node. Why it connected to the removed link ?");
      }
      if (nodeLinkCount == 1)
      {
        return fromNodeId;
      }

      nodeLinkCount = GetNodeConnectedLinkCount(toNodeId);
      if (nodeLinkCount == 0)
      {
        throw new InvalidDataException("The node is a unlinked node. Why it connected to the removed link ?");
      }
      if (nodeLinkCount == 1)
      {
        return toNodeId;
      }
      return string.Empty;
    }

    /// <summary>
    /// A missing end counts as removable; a pipe with no single-link end is kept; otherwise the
    /// dead-end node's type decides.
    /// </summary>
    private bool checkEndPipe(string fromNodeId, string toNodeId)
    {
      bool endnodeFeature = false;
      if (string.IsNullOrEmpty(fromNodeId) || string.IsNullOrEmpty(toNodeId))
      {
        return true;
      }
      string endnodeID = getDeadEndofPipe(fromNodeId, toNodeId);
      if (!string.IsNullOrEmpty(endnodeID))
      {
        endnodeFeature = checkEndNode(endnodeID);
      }
      return endnodeFeature;
    }

    private bool checkEndNode(string nodeID)
    {
      // A node with no TypeNo never blocks removal; only in MOUSE networks do TypeNo 2 or 3 make
      // this return false, which keeps the pipe.
      int? nodeType = DataTables["msm_Node"].GetInt(nodeID, "TypeNo"); 
      if (!nodeType.HasValue)
      {
        return true;
      }
      switch (Param.system)
      {
        case SimplificationParameters.MOUSE:
          {
            if (nodeType == 2 || 
                nodeType == 3)
              return false;
            break;
          }
      }
      return true;
    }


    private IList<string> processLayer(Constants.Layers layerid)
    {
      IList<string> nodes = findUnlinkedNodes(layerid);
      // removedNodes reports only unlinked nodes from this pass, not nodes dropped later with
      // their pipes.
      Param.removedNodes = nodes.Count;
      return nodes;
    }

    /// <summary>
    /// nodesSet caches each node's remaining link count, which is read once from
    /// GetNodeConnectedLinkCount and then decremented per removed pipe. A node is queued when its
    /// count before this pipe was 1. Example: a node with 2 links is stored as 1 after the first
    /// pipe and queued on the second. Returns the number of nodes queued; callers ignore it.
    /// </summary>
    private int addNodesOfPipeToRemove(string fromNodeId, string toNodeId, Hashtable nodesSet, HashSet<string> selectList)
    {
      int result = 0;
      string nodeID = fromNodeId;
      int nodeLinkCount = 0;
      if (!string.IsNullOrEmpty(nodeID))
      {
        if (nodesSet.ContainsKey(nodeID))
        {
          nodeLinkCount = (int)nodesSet[nodeID];
          nodesSet[nodeID] = nodeLinkCount - 1;
        }
        else
        {
          nodeLinkCount = GetNodeConnectedLinkCount(nodeID);
          if (nodeLinkCount == 0)
          {
            throw new InvalidDataException("The node is a unlinked node. Why it connected to the removed link ?");
          }
          nodesSet.Add(nodeID, nodeLinkCount - 1);
        }
        if (!string.IsNullOrEmpty(nodeID) && nodeLinkCount == 1)
        {
          DeleteSet.Add(new Tuple<string, Constants.Layers>(nodeID, Constants.Layers.NODE));
          selectList.Add(nodeID);
          result += 1;
        }
      }
      // A missing from node only skips that end, but a missing to node ends the method.
      if (string.IsNullOrEmpty(toNodeId))
      {
        return result;
      }

      nodeID = toNodeId;
      if (nodesSet.ContainsKey(nodeID))
      {
        nodeLinkCount = (int)nodesSet[nodeID];
        nodesSet[nodeID] = nodeLinkCount - 1;
      }
      else
      {
        nodeLinkCount = GetNodeConnectedLinkCount(nodeID);
        if (nodeLinkCount == 0)
        {
          throw new InvalidDataException("The node is a unlinked node. Why it connected to the removed link ?");
        }
        nodesSet.Add(nodeID, nodeLinkCount - 1);
      }
      if (!string.IsNullOrEmpty(nodeID) && nodeLinkCount == 1)
      {
        selectList.Add(nodeID);
        DeleteSet.Add(new Tuple<string, Constants.Layers>(nodeID, Constants.Layers.NODE));
        result += 1;
      }
      return result;
    }

    protected override void DoAction(SimplificationParameters param, WorkItem workItem)
    {
      _workItem = workItem;

      _workItem.EventTopics["ToolsProgressEvent"].Fire(this, new StatusInfoEventArgs("simpl start", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);

      // The node pass reads the inherited Param while the pipe pass reads the param argument; the
      // two only agree if they hold the same settings.
      var removePipes = param.scrubParam.removeUnlinkedPipes  ||
                        param.scrubParam.removeDeadEndPipesLessThan ||
                        param.scrubParam.removePipesDiameterLessThan;

      if (removePipes)
      {
        _nodeProgressMax = _bPreviewMode ? 35 : 25;
      }
      else
      {
        _nodeProgressMax = _bPreviewMode ? 90 : 60;
      }

      // With node removal off the budget drops to 0, so the pipe pass takes the whole progress
      // range.
      if (param.scrubParam.removeUnlinkedNodes)
      {
        processLayer(Constants.Layers.NODE);
      }
      else _nodeProgressMax = 0;
      if (removePipes)
      {
        param.removedPipes = findPipesByCondition(param);
      }
    }

    /// <summary>
    /// True only when exactly one end has a single link or exactly one end is missing. A pipe whose
    /// ends both have one link is an isolated pipe, left to isUnlinkedPipe. A zero count throws
    /// inside the try, so it returns false.
    /// </summary>
    public bool isDeadEndPipe(string fromNodeId, string toNodeId)
    {
      try
      {
        if (string.IsNullOrEmpty(fromNodeId) && string.IsNullOrEmpty(toNodeId))
        {
          return false;
        }
        if (string.IsNullOrEmpty(fromNodeId) || string.IsNullOrEmpty(toNodeId))
        {
          return true;
        }
        long fromNodeLinkCount = GetNodeConnectedLinkCount(fromNodeId);
        long toNodeLinkCount = GetNodeConnectedLinkCount(toNodeId);

        if (fromNodeLinkCount == 0 || toNodeLinkCount == 0)
        {
          throw new InvalidDataException("The node is a unlinked node. Why it connected to the removed link ?");
        }
        if (fromNodeLinkCount > 1 && toNodeLinkCount > 1)
        {
          return false;
        }
        if (fromNodeLinkCount < 2 && toNodeLinkCount < 2)
        {
          return false;
        }
        if (fromNodeLinkCount  < 2 || toNodeLinkCount  < 2)
        {
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.Message + " " + ex.StackTrace);
        return false;
      }
    }

    /// <summary>
    /// True when an end is missing or both ends have at most one link, meaning the pipe connects to
    /// nothing else. The to node is counted only when the from node passes, and errors give false.
    /// </summary>
    public bool isUnlinkedPipe(string fromNodeId, string toNodeId)
    {
      try
      {
        if (string.IsNullOrEmpty(fromNodeId) || string.IsNullOrEmpty(toNodeId))
        {
          return true;
        }
        int fromNodeLinkCount = GetNodeConnectedLinkCount(fromNodeId);
        if (fromNodeLinkCount > 1)
        {
          return false;
        }
        int toNodeLinkCount = GetNodeConnectedLinkCount(toNodeId);
        if (toNodeLinkCount > 1)
        {
          return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.Message + " " + ex.StackTrace);
        return false;
      }
    }
  }
}
