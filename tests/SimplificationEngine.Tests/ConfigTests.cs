/*
 * Tests how the engine reads user configuration files. Write serializes a config object to a
 * temporary XML file. The tests then check that Main opens a file it is given and reports one that
 * is missing, that CheckConfigClass maps the file's root class to a method constant, and that
 * loadUserConfig copies the file's settings into SimplificationParameters and its sub-parameter
 * objects. They also check that loadUserConfig refuses a file of the base parameter class.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Xunit;
using Engine = LANNOLOR.Amelia.Tools.SimplificationEngine.SimplificationEngine;

namespace SimplificationEngine.Tests
{
  public class ConfigTests
  {
    private static string Write(object config)
    {
      // A fresh GUID name keeps tests that run in parallel from sharing a file; each caller
      // deletes it.
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
      using (var stream = File.Create(path))
      {
        // Serializing with the runtime type makes the root element that of the concrete class,
        // which is what CheckConfigClass reads.
        new XmlSerializer(config.GetType()).Serialize(stream, config);
      }
      return path;
    }

    [Fact]
    public void MainLoadsTheConfigurationFileItIsGiven()
    {
      // Main is private and static, so it is reached through reflection; the example path is
      // resolved from the working directory.
      var main = typeof(Engine).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      main.Invoke(null, new object[] { new[] { Path.Combine("examples", "merging.xml") } });
      // Invoke wraps what Main throws, so the message is read from the inner exception.
      var missing = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new[] { "missing.xml" } }));
      Assert.Equal("Can't open user configuration file.", missing.InnerException.Message);
    }

    [Theory]
    [InlineData(typeof(ScrubbingParam), SimplificationParameters.SCRUBBING)]
    [InlineData(typeof(TrimmingParam), SimplificationParameters.TRIMMING)]
    [InlineData(typeof(MergingParam), SimplificationParameters.MERGING)]
    [InlineData(typeof(SimplificationParameter), -1)]
    public void CheckConfigClassTellsTheKindFromTheRootElement(Type kind, int expected)
    {
      var path = Write(Activator.CreateInstance(kind));
      Assert.Equal(expected, Engine.CheckConfigClass(path));
      File.Delete(path);
      // Once the file is deleted the same path gives -1, so a missing file is reported like an
      // unknown class and does not throw.
      Assert.Equal(-1, Engine.CheckConfigClass(path));
    }

    [Fact]
    public void LoadUserConfigSetsTheMethodAndTheSubParameterFromTheFile()
    {
      var path = Write(new ScrubbingParam { system = 1, areatype = SimplificationParameters.NETWORK_ATTRIBUTE, useNetworkType = true, networkType = 2, pipeLength = 12.5f, NodeFilter = "TypeNo = 2" });
      var param = new SimplificationParameters();
      ParameterUtil.loadUserConfig(param, path);
      // The values are already copied into param, so the file can go before the asserts.
      File.Delete(path);

      Assert.True(param.isScrubbing());
      Assert.Equal(1, param.system);
      Assert.Equal(SimplificationParameters.NETWORK_ATTRIBUTE, param.areatype);
      Assert.True(param.useNetworkType);
      Assert.Equal(2, param.networkType);
      Assert.True(param.isLoadUserConfig);
      Assert.Equal(12.5f, param.scrubParam.pipeLength);
      Assert.Equal("TypeNo = 2", param.scrubParam.NodeFilter);

      // Checks example files, including that the digitised vertices keep their text for
      // _parseVertices.
      Assert.True(Model.Load("trimming.xml").isTrimming());
      Assert.Equal("350,-50;750,-50;750,50;350,50", Model.Load("trimming.xml").TrimParam.DigitiseVertices);
      Assert.True(Model.Load("merging.xml").mergeParam.similarSize);
    }

    [Fact]
    public void LoadUserConfigRefusesAFileOfAnotherKind()
    {
      var path = Write(new SimplificationParameter());
      var error = Assert.Throws<Exception>(() => ParameterUtil.loadUserConfig(new SimplificationParameters(), path));
      File.Delete(path);
      Assert.Equal("Invalid user config file.", error.Message);
    }
  }
}
