// Host example: does the host application's part of a run. It opens the model through the stand-in
// data layer, puts it and the stand-in map view into a WorkItem's services, loads the user
// configuration and runs the simplification engine, then prints the counts that the tools leave.
using System;
using LANNOLOR.Amelia.DataModule.Interface.Data;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.SimplificationEngine;
using Microsoft.Practices.CompositeUI;

if (args.Length < 2)
{
  Console.Error.WriteLine("usage: SimplificationHost <model.sqlite> <config.xml> [preview]");
  return 2;
}

using (var dataTables = new DataTableContainer(args[0]))
{
  var workItem = new WorkItem();
  workItem.Services.Add<IDataTableContainer>(dataTables);
  workItem.Services.Add<IMapViewAccessor>(new ConsoleMapView());

  var param = new SimplificationParameters();
  ParameterUtil.loadUserConfig(param, args[1]);
  new SimplificationEngine(workItem, param, args.Length > 2 && args[2] == "preview");

  Console.WriteLine("removedNodes: " + param.removedNodes);
  Console.WriteLine("removedPipes: " + param.removedPipes);
  Console.WriteLine("mergeToPipes: " + param.mergeToPipes);
  Console.WriteLine("mergedPipes: " + param.mergedPipes);
  Console.WriteLine("mergeDeleteNodes: " + param.mergeDeleteNodes);
  Console.WriteLine("upCatchments: " + param.upCatchments);
  Console.WriteLine("downCatchments: " + param.downCatchments);
  Console.WriteLine("upLoads: " + param.upLoads);
  Console.WriteLine("downLoads: " + param.downLoads);
}
return 0;
