/*
 * Holds the trimming settings and the two layer lists the Trimmer walks, lines first and then
 * points. SetupNetworkLayers empties both lists and refills them only for MOUSE: manholes and
 * outlets as points, and conduits, pumps, orifices, weirs, valves and channels as lines. SWMM,
 * EPNET and any other code leave both lists empty.
 */
namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    using System.Collections.Generic;
    using LANNOLOR.Amelia.SharedComponents.Constants;

    public class TrimmingParam : SimplificationParameter
    {
        /// <summary>
        /// Readonly, so the list objects are never replaced; the getters hand out these same lists,
        /// whose contents callers may still change.
        /// </summary>
        private readonly List<Layers> _lineLayers;
        private readonly List<Layers> _pointLayers;

        public TrimmingParam()
        {
            this._pointLayers = new List<Layers>();
            this._lineLayers = new List<Layers>();
        }

        public List<Layers> PointLayers => this._pointLayers;
        public List<Layers> LineLayers => this._lineLayers;

        public int userSystem { get; set; }
        public int treatScope { get; set; }
        public int system { get; set; }
        public bool useNetworkType { get; set; }
        public int networkType { get; set; }

        public void SetupNetworkLayers(int muSystem)
        {
            // Clearing first keeps repeated calls from piling up duplicate layers.
            this._pointLayers.Clear();
            this._lineLayers.Clear();
            switch (muSystem)
            {
                case SimplificationParameters.MOUSE:
                    {
                        this._pointLayers.Add(Layers.ManholeLayer);
                        this._pointLayers.Add(Layers.OutletLayer);

                        this._lineLayers.Add(Layers.ConduitLayer);
                        this._lineLayers.Add(Layers.PumpLayer);
                        this._lineLayers.Add(Layers.OrificeLayer);
                        this._lineLayers.Add(Layers.WeirLayer);
                        this._lineLayers.Add(Layers.ValveLayer);
                        this._lineLayers.Add(Layers.ChannelLayer);
                    }
                    break;
                case SimplificationParameters.SWMM:
                case SimplificationParameters.EPNET:
                    break;
                default:
                    break;
            }
        }
    }
}
