/*
 * Holds the settings for merging network elements. Most members come in pairs: a flag saying that
 * an attribute must be similar, and the difference allowed for it. Separate integer codes pick how
 * each attribute is merged, and others give the network system, type and scope to treat.
 * XmlSerializer writes and reads the public fields and properties, except SmallestValues, which
 * lives only in memory and is emptied by ResetSmallestValues.
 */
namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    using System.Xml.Serialization;
    using System.Collections;

    public class MergingParam : SimplificationParameter
    {
        private const int MOUSE = 1;
        private const int SWMM = 2;
        private const int EPNET = 3;

        /// <summary>
        /// Codes 1 to 3 for how merged values are combined; the mergeMe_ and mergeMethod properties
        /// are plain ints, and nothing here checks them against this range.
        /// </summary>
        private const int METHOD_WEIGHTED_AVG = 1;
        private const int METHOD_MAXIMUM = 2;
        private const int METHOD_MINIMUM = 3;

        /// <summary>
        /// XmlSerializer cannot handle a Hashtable, so this table is left out when the parameters
        /// are saved, and it starts empty again after loading.
        /// </summary>
        [XmlIgnore]
        public Hashtable SmallestValues = new Hashtable();
        /// <summary>
        /// Starts at -1, while the other Smallest fields default to 0.
        /// </summary>
        public float SmallestValue = -1;
        public float SmallestAge;
        public float SmallestDiameter;
        public float SmallestFriction;
        public float SmallestFrictionLoss;
        public float SmallestPipeInvertLevel;
        public float SmallestSize;
        public float SmallestSlope;
        public bool SimilarSlopePercentage { get; set; }
        public float SimilarSlopePercentageDiff { get; set; }
        public float SlopeLowLimit { get; set; }
        public float SlopeHighLimit { get; set; }

        public bool SimilarPipeDirection { get; set; }
        public float SimilarPipeDirectionDiff { get; set; }
        public bool needDistinct { get; set; }
        public string prefix { get; set; }
        public bool similarDiameter { get; set; }
        public float similarDiameterDif { get; set; }
        public int mergeMe_DemandCoeff4 { get; set; }
        public int userSystem { get; set; }
        public int mergeMe_DemandCoeff3 { get; set; }
        public int mergeMe_DemandCoeff2 { get; set; }
        public int mergeMe_DemandCoeff1 { get; set; }
        public int mergeMe_WaveSpeed { get; set; }
        public int mergeMe_UserLength { get; set; }
        public int mergeMe_Age { get; set; }
        public int mergeMe_LocalLoss { get; set; }
        public int mergeMe_Friction { get; set; }
        public int mergeMe_Diameter { get; set; }
        public bool useNetworkType { get; set; }
        public int networkType { get; set; }
        public int treatScope { get; set; }
        public int system { get; set; }
        public bool similarSize { get; set; }
        public float similarSizeDif { get; set; }
        public bool similarSlope { get; set; }
        public float similarSlopeDif { get; set; }
        public bool similarPipeInvertIevel { get; set; }
        public float similarPipeInvertLevelDif { get; set; }
        public bool sameMaterial { get; set; }
        public bool similarAge { get; set; }
        public int similarAgeDif { get; set; }
        public bool similarFrictionLoss { get; set; }
        public float similarFrictionLossDif { get; set; }
        public bool similarFriction { get; set; }
        public float similarFrictionDif { get; set; }

        public int mergeMethodSize { get; set; }
        public int mergeMethodFrictionLoss { get; set; }

        public void ResetSmallestValues()
        {
            // Replaces the table instead of clearing it, so code still holding the old Hashtable
            // keeps its entries while this object starts from an empty one.
            this.SmallestValues = new Hashtable();
        }
    }
}
