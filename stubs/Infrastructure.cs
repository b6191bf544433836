// Stand-in for the host's LANNOLOR.Amelia.Infrastructure.Interface assembly: the progress event's arguments.
using System;
using System.Diagnostics;

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
  public class StatusInfoEventArgs : EventArgs
  {
    public StatusInfoEventArgs(string message, bool isError, TraceEventType eventType, int progress, int maximum)
    {
      Message = message;
      IsError = isError;
      EventType = eventType;
      Progress = progress;
      Maximum = maximum;
    }

    public string Message { get; }
    public bool IsError { get; }
    public TraceEventType EventType { get; }
    public int Progress { get; }
    public int Maximum { get; }
  }
}
