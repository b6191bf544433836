/*
 * Holds the scrubbing settings: which system and network type to treat, flags for removing
 * unlinked nodes, unlinked pipes, dead-end pipes and small pipes, and two float thresholds,
 * pipeLength and pipeDiameter.
 */
namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    public class ScrubbingParam : SimplificationParameter
    {
        public int userSystem { get; set; }
        public int system { get; set; }
        public bool useNetworkType { get; set; }
        public int networkType { get; set; }

        public bool removeUnlinkedNodes { get; set; }
        public bool removeUnlinkedPipes { get; set; }
        public float pipeLength { get; set; }
        public bool removeDeadEndPipesLessThan { get; set; }
        public bool removePipesDiameterLessThan { get; set; }
        public float pipeDiameter { get; set; }
    }
}
