/*
 * Marks network elements for deletion in two passes. DoAction stores the work item first, because
 * doTrimming fires its progress events through it. doTrimming rebuilds the layer lists for
 * param.system, then walks every line layer and after that every point layer, adding each chosen
 * id with its layer to the shared DeleteSet. Highlighting happens only in preview mode, and the
 * count of removed elements is written back into param.
 */
namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.CompositeUI.EventBroker;
    using LANNOLOR.Amelia.SharedComponents.Constants;
    using LANNOLOR.Amelia.Infrastructure.Interface;
    using ToolCommon;

    public class Trimmer : BaseTool
    {
        /// <summary>
        /// Assigned in DoAction and used by doTrimming to fire progress events; it is null until
        /// DoAction runs.
        /// </summary>
        private WorkItem _workItem;

        public Trimmer(string currNetworkName)
            : base(currNetworkName)
        {
        }

        protected HashSet<Tuple<string, Layers>> doTrimming(SimplificationParameters param)
        {
            // Neither counter changes in this method, so both are 0 when copied into the result
            // fields of param.
            int wasteSources = 0;
            int sanSources = 0;
            // Preview mode ends its progress at 90 and normal mode at 60; the line pass reports
            // half of that, 45 or 30.
            int progress_value = _bPreviewMode ? 90 : 60;
            // For any system other than MOUSE, both layer lists come back empty, so neither pass
            // marks anything.
            param.TrimParam.SetupNetworkLayers(param.system);

            List<string> removedLines = new List<string>();
            _workItem.EventTopics["ToolsProgressEvent"].Fire(
                this,
                new StatusInfoEventArgs("simpl start", false, TraceEventType.Information, -1, 100),
                null,
                PublicationScope.Global);

            //In EDIT, select all of the disconnected node and highlight them

            IList UnconnectedWebNodes = new ArrayList();
            {
                //delete lines first
                foreach (Layers lineLayer in param.TrimParam.LineLayers)
                {
                    // A null result is allowed here and skips the layer.
                    IList<string> ids = getInterestArea(lineLayer);

                    List<string> removedInLayer = new List<string>();
                    if (ids != null)
                    {
                        foreach (string id in ids)
                        {
                            // Empty ids are skipped, and no line is marked at all when
                            // useNetworkType is set.
                            if (!string.IsNullOrEmpty(id) && !param.useNetworkType)
                            {
                                // DeleteSet compares tuples by value, so an id already in it is
                                // not added again, yet removedLines still counts it.
                                DeleteSet.Add(new Tuple<string, Layers>(id, lineLayer));
                                removedLines.Add(id);
                                removedInLayer.Add(id);
                            }
                        }
                    }
                    if (removedInLayer.Count > 0 && _bPreviewMode)
                    {
                        MapViewAccessor.Highlight(ToolUtil.GetLayerTableName(lineLayer), removedInLayer, false);
                    }
                }

                _workItem.EventTopics["ToolsProgressEvent"].Fire(
                    this,
                    new StatusInfoEventArgs("simpl pct", false, TraceEventType.Information, progress_value / 2, 100),
                    null,
                    PublicationScope.Global);

                param.removedPipes = removedLines.Count;

                List<string> removedPoints = new List<string>();

                {
                    //delete nodes at last
                    foreach (Layers pointLayer in param.TrimParam.PointLayers)
                    {
                        IList<string> ids = getInterestArea(pointLayer);
                        List<string> removedInLayer = new List<string>();
                        foreach (string id in ids)
                        {
                            // A point is marked when isNodeConnectedWithOtherPart returns false;
                            // the list passed in is empty, since nothing in this method fills it.
                            if (!isNodeConnectedWithOtherPart(id, UnconnectedWebNodes))
                            {
                                DeleteSet.Add(new Tuple<string, Layers>(id, pointLayer));
                                removedPoints.Add(id);
                                removedInLayer.Add(id);
                            }
                        }
                        if (removedInLayer.Count > 0 && _bPreviewMode)
                        {
                            MapViewAccessor.Highlight(ToolUtil.GetLayerTableName(pointLayer), removedInLayer, false);
                        }
                    }

                    _workItem.EventTopics["ToolsProgressEvent"].Fire(
                        this,
                        new StatusInfoEventArgs("simpl pct", false, TraceEventType.Information, progress_value, 100),
                        null,
                        PublicationScope.Global);

                    param.removedNodes = removedPoints.Count;

                    // EPNET results go to the demand fields and all other systems to the catchment
                    // fields; with both counters at 0, each of these is set to 0.
                    if (param.system == SimplificationParameters.EPNET)
                    {
                        param.upDemands = sanSources;
                        param.downDemands = wasteSources;
                    }
                    else
                    {
                        param.toDownstreamCatchments = wasteSources;
                        param.toUpstreamCatchments = sanSources;
                        param.upCatchments = sanSources;
                        param.downCatchments = wasteSources;
                    }

                    MapViewAccessor.RefreshMap(false, false);

                    // Returns DeleteSet itself, not a copy, and nothing here clears it, so entries
                    // from before this run stay in it.
                    return DeleteSet;
                }
            }
        }

        protected override void DoAction(SimplificationParameters param, WorkItem workItem)
        {
            this._workItem = workItem;
            // _workItem must be set first, because doTrimming fires its events through it.
            DeleteSet = doTrimming(param);
        }
    }
}
