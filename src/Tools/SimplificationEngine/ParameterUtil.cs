/*
 * Reads a user configuration XML file into a SimplificationParameters object. The file's kind is
 * first detected by SimplificationEngine.CheckConfigClass, and the file is then deserialized as
 * the matching scrubbing, trimming or merging parameter class. The loaded object replaces only the
 * matching sub-parameter, while system, useNetworkType, networkType, method and areatype are
 * always overwritten. The thread culture is switched to en-US while the file is read and is
 * restored afterwards, even when reading fails.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using LANNOLOR.Amelia.Tools.SimplificationEngine.Properties;


namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  public static class ParameterUtil
  {
    /// <summary>
    /// Load a user configuration file (a serialized ScrubbingParam, TrimmingParam or MergingParam) into param.
    /// </summary>
    /// <param name="param"></param>
    /// <param name="xmlfilepath"></param>
    public static void loadUserConfig(SimplificationParameters param, string xmlfilepath)
    {
      // A missing file and an unrecognized file both throw before param is touched, so a failed
      // load leaves the previous settings in place.
      if (!File.Exists(xmlfilepath))
      {
        throw new Exception(Resources.ParameterUtil_Can_t_open_user_configuration_file);
      }
      int configtype = SimplificationEngine.CheckConfigClass(xmlfilepath);
      if (configtype == -1)
      {
        throw new Exception("Invalid user config file.");
      }
      // The caller's culture is saved here so that the finally block can put it back. Otherwise a
      // failed load would leave the thread in en-US.
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      SimplificationParameter loaded;
      try
      {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        using (FileStream fsr = new FileStream(xmlfilepath, FileMode.Open, FileAccess.Read))
        {
          switch (configtype)
          {
            case SimplificationParameters.SCRUBBING:
              ScrubbingParam scrub = (ScrubbingParam)new XmlSerializer(typeof(ScrubbingParam)).Deserialize(fsr);
              param.scrubParam = scrub;
              param.system = scrub.system;
              param.useNetworkType = scrub.useNetworkType;
              param.networkType = scrub.networkType;
              loaded = scrub;
              break;
            case SimplificationParameters.TRIMMING:
              TrimmingParam trim = (TrimmingParam)new XmlSerializer(typeof(TrimmingParam)).Deserialize(fsr);
              param.TrimParam = trim;
              param.system = trim.system;
              param.useNetworkType = trim.useNetworkType;
              param.networkType = trim.networkType;
              loaded = trim;
              break;
            // Any type code other than SCRUBBING or TRIMMING is read as a MergingParam, because
            // CheckConfigClass has already ruled out -1.
            default:
              MergingParam merge = (MergingParam)new XmlSerializer(typeof(MergingParam)).Deserialize(fsr);
              param.mergeParam = merge;
              param.system = merge.system;
              param.useNetworkType = merge.useNetworkType;
              param.networkType = merge.networkType;
              loaded = merge;
              break;
          }
        }
      }
      catch (IOException ex)
      {
        // Only IOException is turned into the resource message. Exceptions from Deserialize, such
        // as malformed XML, pass through unchanged.
        Trace.WriteLine(ex.Message + " " + ex.StackTrace);
        throw new Exception(Resources.ParameterUtil_Can_t_open_user_configuration_file);
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
      // These fields are set only after a successful deserialization, so isLoadUserConfig never
      // becomes true for a partial load.
      param.method = configtype;
      param.areatype = loaded.areatype;
      param.isLoadUserConfig = true;
    }
  }
}
