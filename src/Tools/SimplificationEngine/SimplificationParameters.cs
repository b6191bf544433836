/*
 * Carries one simplification run's settings: network system, method, and area type. It also
 * carries the per-method settings objects, result counters written back by the tools, and lookup
 * tables keyed by MUID. Integer constants give the codes for systems, methods, area types and move
 * methods, and the is… helpers compare against them. Each Add… table method keeps only the first
 * value for a key. Each Get… method returns an empty string when the key is absent, and otherwise
 * formats the value with current-culture conversion, scaling some values by 100.
 */
using System;
using System.Collections;
using LANNOLOR.Amelia.Tools.ToolCommon;
using System.Xml.Serialization;

namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  /// <summary>
  /// Defaults: method MERGING and system MOUSE. areatype starts at 0, which matches none of the
  /// area-type constants.
  /// </summary>
  public class SimplificationParameters : Parameters
  {
    /// <summary>
    /// Values must keep the type their Add method stored, because getters unbox directly and a
    /// different boxed type throws InvalidCastException.
    /// </summary>
    private readonly Hashtable _ageTable = new Hashtable();
    private readonly Hashtable _angleTable = new Hashtable();
    private readonly Hashtable _frictionTable = new Hashtable();
    private readonly Hashtable _keyNodesTable = new Hashtable();
    private readonly Hashtable _materialTable = new Hashtable();
    private readonly Hashtable _pipeInvert = new Hashtable();
    private readonly Hashtable _sizeTable = new Hashtable();
    /// <summary>
    /// The sub-parameter objects start non-null, so callers such as Scrubber can read scrubParam
    /// without creating it.
    /// </summary>
    private TrimmingParam _TrimParam = new TrimmingParam();
    /// <summary>
    /// Ids only; the value is always "msm_Node", so these behave as sets.
    /// </summary>
    private Hashtable _deletedNodes = new Hashtable();
    private MergingParam _mergeParam = new MergingParam();
    private int _method = MERGING;
    private int _areatype;
    private SambaParam _sambaParam = new SambaParam();
    private ScrubbingParam _scrubParam = new ScrubbingParam();
    private Hashtable _slopePercentageTable = new Hashtable();
    private Hashtable _slopeTable = new Hashtable();
    private int _system = MOUSE;
    /// <summary>
    /// isCS treats MOUSE and SWMM alike, and isWD matches only EPNET; Scrubber skips its dead-end
    /// rule for EPNET.
    /// </summary>
    public const int MOUSE = 1;
    public const int SWMM = 2;
    public const int EPNET = 3;

    // Simplification method
    public const int SCRUBBING = 1;
    public const int TRIMMING = 2;
    public const int MERGING = 3;
    public const int SAMBA = 4;

    // area type
    public const int COMPLETE = 1;
    public const int POLYGON = 2;
    public const int DIGITIZE = 3;
    public const int FLAG = 4;
    public const int NETWORK_SELECTION = 5;
    public const int NETWORK_ATTRIBUTE = 6;
    public const int SELECTION_FILE = 7;

    // Move Method
    public const int MOVE_TO_UPSTREAM = 1;
    public const int MOVE_TO_DOWNSTREAM = 2;
    public const int MOVE_TO_CLOSEST = 3;
    public const int MOVE_TO_CLOSEST_TOTAL = 4;
    public const int MOVE_TO_NOCONNECT = 5;

    public string LoadsBDisconnected { get; set; }

    public string RequiredElementsFile { get; set; }

    //for xml and txt output
    public string CatchmentsBDisconnected { get; set; }


    /// <summary>
    /// XmlIgnore keeps this untyped object out of XmlSerializer output.
    /// </summary>
    [XmlIgnore]
    public object TmpObject;

    public bool isRecompute;

    public ScrubbingParam scrubParam
    {
      get { return _scrubParam; }
      set { _scrubParam = value; }
    }

    public TrimmingParam TrimParam
    {
      get { return _TrimParam; }
      set { _TrimParam = value; }
    }

    public int user_LoadMethod { get; set; }

    // parameter for auto-delete unlinked node of track, reuse
    public bool useNetworkType { get; set; }

    public int networkType { get; set; }

    // marks that the simplification comes from a loaded user configuration
    public bool isLoadUserConfig { get; set; }

    /// <summary>
    /// mark "can be merged" in info table
    /// </summary>
    public bool needMergeMethod { get; set; }

    public int system
    {
      get { return _system; }
      set { _system = value; }
    }

    public int method
    {
      get { return _method; }
      set { _method = value; }
    }

    public int areatype
    {
      get { return _areatype; }
      set { _areatype = value; }
    }

    public ShapeType polygon { get; set; }
    public string selectedBoundaryLayer { get; set; }

    public MergingParam mergeParam
    {
      get { return _mergeParam; }
      set { _mergeParam = value; }
    }

    public SambaParam sambaParam
    {
      get { return _sambaParam; }
      set { _sambaParam = value; }
    }
    /// <summary>
    /// Scrubber writes removedPipes as the number of pipes it queued and removedNodes as the number
    /// of unlinked nodes it found.
    /// </summary>
    public int removedPipes { get; set; }
    public int removedNodes { get; set; }

    public int mergedPipes { get; set; }
    public int mergeToPipes { get; set; }
    public int mergeDeleteNodes { get; set; }
    public int downCatchments { get; set; }

    public int upCatchments { get; set; }
    public int downDemands { get; set; }
    public int upDemands { get; set; }
    public int downLoads { get; set; }
    public int upLoads { get; set; }
    public int totalPipes { get; set; }
    public int toUpstreamCatchments { get; set; }
    public int toDownstreamCatchments { get; set; }

    /// <summary>
    /// Copies only system, area type and method; every table, counter and sub-parameter object
    /// keeps its current value.
    /// </summary>
    public void SetParameter(SimplificationParameters param)
    {
      _system = param.system;
      _areatype = param.areatype;
      _method = param.method;
    }

    public void AddKeyNode(string muid)
    {
      // The indexer overwrites, so adding the same id twice is harmless; only the key's presence
      // is used.
      _keyNodesTable[muid] = "msm_Node";
    }

    public bool IsKeyNode(string muid)
    {
      return _keyNodesTable.ContainsKey(muid);
    }

    public void AddFeatureFriction(string node, double friction)
    {
      if (!_frictionTable.ContainsKey(node))
      {
        _frictionTable.Add(node, friction);
      }
    }

    public String GetFeatureFriction(string muid)
    {
      String strFriction = "";
      if (_frictionTable.ContainsKey(muid))
      {
        // The stored double is narrowed to float and scaled by 100, so 0.25 gives "25".
        strFriction = "" + ((float)(double)_frictionTable[muid] * 100);
      }
      return strFriction;
    }

    public void AddFeatureAge(string muid, float age)
    {
      if (!_ageTable.ContainsKey(muid))
      {
        _ageTable.Add(muid, age);
      }
    }

    public String GetFeatureAge(string muid)
    {
      String strAge = "";
      if (_ageTable.ContainsKey(muid))
      {
        // Age is stored as a float and formatted with ToString, without scaling.
        strAge = _ageTable[muid].ToString();
      }
      return strAge;
    }

    public void addFeatureMaterial(string muid, string same)
    {
      if (!_materialTable.ContainsKey(muid))
      {
        _materialTable.Add(muid, same);
      }
    }

    public string GetFeatureMaterial(string muid)
    {
      if (_materialTable.ContainsKey(muid)) return _materialTable[muid] as String;
      return "";
    }

    public void AddFeatureInvert(string node, double invert)
    {
      if (!_pipeInvert.ContainsKey(node))
      {
        _pipeInvert.Add(node, invert);
      }
    }

    public String GetFeatureInvert(string muid)
    {
      String strInvert = "";
      if (_pipeInvert.ContainsKey(muid))
      {
        // Invert, like slope below, is narrowed to float but not scaled.
        strInvert = "" + (float)(double)_pipeInvert[muid];
      }
      return strInvert;
    }

    public void AddFeatureSize(string node, double size)
    {
      if (!_sizeTable.ContainsKey(node))
      {
        _sizeTable.Add(node, size);
      }
    }

    public String GetFeatureSize(string muid)
    {
      String strSize = "";
      if (_sizeTable.ContainsKey(muid))
      {
        // Same scaling as friction: 0.5 gives "50".
        strSize = "" + ((float)(double)_sizeTable[muid] * 100);
      }
      return strSize;
    }

    public void AddFeatureSlope(string node, double slope)
    {
      if (!_slopeTable.ContainsKey(node))
      {
        _slopeTable.Add(node, slope);
      }
    }

    /// <summary>
    /// Clears the global slope table.
    /// </summary>
    public void ClearFeatureSlope()
    {
      // Replacing the table rather than clearing it is why this field and the slope-percentage
      // table are not readonly.
      _slopeTable = new Hashtable();
    }

    public void AddFeatureSlopePercentage(string muid, float slopePercentage)
    {
      if (!_slopePercentageTable.ContainsKey(muid))
      {
        _slopePercentageTable.Add(muid, slopePercentage);
      }
    }

    /// <summary>
    /// Clears the global slope percentage table.
    /// </summary>
    public void ClearFeatureSlopePercentage()
    {
      _slopePercentageTable = new Hashtable();
    }

    public String GetFeatureSlopePercentage(string muid)
    {
      String strSlopePercentage = "";
      if (_slopePercentageTable.ContainsKey(muid))
      {
        // Slope percentage and angle are stored as float, so they are unboxed straight to float
        // with no double step.
        strSlopePercentage = "" + (float)_slopePercentageTable[muid];
      }
      return strSlopePercentage;
    }

    public String GetFeatureSlope(string muid)
    {
      String strSlope = "";
      if (_slopeTable.ContainsKey(muid))
      {
        strSlope = "" + (float)(double)_slopeTable[muid];
      }
      return strSlope;
    }

    public void AddRemovedNode(string muid)
    {
      if (!_deletedNodes.ContainsKey(muid))
      {
        _deletedNodes.Add(muid, "msm_Node");
      }
    }

    public void ClearRemovedNodes()
    {
      _deletedNodes = new Hashtable();
    }

    public int GetRemovedNodesCount()
    {
      // Counts distinct ids, since AddRemovedNode ignores repeats.
      return _deletedNodes.Count;
    }

    public void AddFeatureAngle(string muid, float angle)
    {
      if (!_angleTable.ContainsKey(muid))
      {
        _angleTable.Add(muid, angle);
      }
    }

    public String GetFeatureAngle(string muid)
    {
      String strAngle = "";
      if (_angleTable.ContainsKey(muid))
      {
        strAngle = "" + (float)_angleTable[muid];
      }
      return strAngle;
    }

    public bool IsNodeRemoved(string muid)
    {
      return _deletedNodes.ContainsKey(muid);
    }

    public bool isCS()
    {
      if (_system == MOUSE || _system == SWMM)
        return true;
      return false;
    }

    public bool isWD()
    {
      if (_system == EPNET)
        return true;
      return false;
    }

    public bool isMouse()
    {
      return _system == MOUSE;
    }

    public bool isScrubbing()
    {
      return method == SCRUBBING;
    }

    public bool isTrimming()
    {
      return method == TRIMMING;
    }

    public bool isMerging()
    {
      return method == MERGING;
    }

    public enum ShapeType
    {
      /// <summary>
      /// Invalid is 0, so an unset polygon property reads as Invalid.
      /// </summary>
      Invalid = 0,
      Point,
      Line,
      Polygon
    }
  }
}
