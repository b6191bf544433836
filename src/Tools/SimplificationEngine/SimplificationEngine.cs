using System;
using System.Diagnostics;
using System.IO;
using LANNOLOR.Amelia.DataModule.Interface.Data;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;
using Microsoft.Practices.CompositeUI;


namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
  public class SimplificationEngine
  {
    #region Constructors

    /// <summary>
    /// Runs only the pass whose code equals param.method, so at most one of the three runs per
    /// instance; SAMBA or any other code runs none. Each pass gets the same preview flag.
    /// </summary>
    public SimplificationEngine(WorkItem workItem, SimplificationParameters param, bool bPreviewMode)
    {
      if (param.isScrubbing())
      {
        Scrubber scrubber = new Scrubber("");
        scrubber.DoProcess(param, workItem, bPreviewMode);
      }
      if (param.isTrimming())
      {
        Trimmer trimmer = new Trimmer("");
        trimmer.DoProcess(param, workItem, bPreviewMode);
      }
      if (param.isMerging())
      {
        Merger merger = new Merger("");
        merger.DoProcess(param, workItem, bPreviewMode);
      }
    }

    #endregion

    public IDataTableContainer DataTables = null;



    [STAThread]
    private static void Main(string[] args)
    {
      // Load the configuration file.
      SimplificationParameters loadedParam = new SimplificationParameters();
      // Expects the config path as the first argument; with no arguments args[0] throws.
      ParameterUtil.loadUserConfig(loadedParam, args[0]);
    }

    public void Load(string xmlFile)
    {
    }

    /// <summary>
    /// Check the xmlfile where some configure content is.
    /// </summary>
    /// <param name="xmlfilepath"></param>
    /// <returns></returns>
    public static int CheckConfigClass(string xmlfilepath)
    {
      // Stays -1 when the root element is none of the three parameter classes.
      int type = -1;
      StreamReader sr = null;
      try
      {
        int lineIndex = 0;
        sr = new StreamReader(xmlfilepath);
        string content = sr.ReadLine();
        while (content != null)
        {
          lineIndex++;
          if (lineIndex == 2 || !content.TrimStart().StartsWith("<?", StringComparison.Ordinal))
          {
            content = content.Trim();
            //remove '<'
            content = content.Substring(1, content.IndexOfAny(new[] { ' ', '/', '>' }) - 1);
            if (content.Trim().Equals("ScrubbingParam"))
            {
              type = SimplificationParameters.SCRUBBING;
            }
            if (content.Trim().Equals("TrimmingParam"))
            {
              type = SimplificationParameters.TRIMMING;
            }
            if (content.Trim().Equals("MergingParam"))
            {
              type = SimplificationParameters.MERGING;
            }
            break;
          }
          else
          {
            content = sr.ReadLine();
          }
        }
        return type;
      }
      catch (IOException ex)
      {
        Trace.WriteLine(ex.Message + " " + ex.StackTrace);
        return -1;
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.Message + " " + ex.StackTrace);
        return -1;
      }
      finally
      {
        if (sr != null)
        {
          sr.Close();
        }
      }
    }

    /// <summary>
    /// Use to load user configuration for one click master
    /// </summary>
    /// <param name="xmlfilepath"></param>
    private static void LoadUserConfig(string xmlfilepath)
    {
      FileInfo fileInfo = new FileInfo(xmlfilepath);
      int configtype = -1;
      // A missing file returns without error; only an existing file is checked.
      if (fileInfo.Exists)
      {
        configtype = CheckConfigClass(xmlfilepath);
        if (configtype == -1)
        {
          throw new Exception("Invalid user config file.");
        }
        FileStream fsr = new FileStream(xmlfilepath, FileMode.Open);
        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        try
        {
          // Switches to en-US with '.' as the percent decimal separator. The finally block
          // restores the caller's culture even when this throws.
          System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
          System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.PercentDecimalSeparator = ".";
          if (-1 == configtype)
          {
            throw new Exception("can't read XML file");
          }
        }
        catch (FileNotFoundException filex)
        {
          Trace.WriteLine(filex.Message + " " + filex.StackTrace);
          throw new Exception("File not found.");
        }
        catch (IOException ioex)
        {
          Trace.WriteLine(ioex.Message + " " + ioex.StackTrace);
          throw new Exception("Can't read user config file.");
        }
        catch (Exception ex)
        {
          Trace.WriteLine(ex.Message + " " + ex.StackTrace);
          throw new Exception("Invalid format of user config file.");
        }
        finally
        {
          System.Threading.Thread.CurrentThread.CurrentCulture = culture;
          if (fsr != null)
          {
            fsr.Close();
          }
        }
      }
    }
  }
}
