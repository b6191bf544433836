// Stand-in for the host's CAB assembly Microsoft.Practices.CompositeUI (not on NuGet):
// the WorkItem that holds the host's services and event topics.
using System;
using System.Collections.Generic;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace Microsoft.Practices.CompositeUI
{
  public class WorkItem
  {
    public ServiceCollection Services { get; } = new ServiceCollection();

    public EventTopicCollection EventTopics { get; } = new EventTopicCollection();
  }

  public class ServiceCollection
  {
    private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

    public void Add<T>(T service)
    {
      _services[typeof(T)] = service;
    }

    public T Get<T>()
    {
      object service;
      return _services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
    }
  }

  public class EventTopicCollection
  {
    private readonly Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();

    public EventTopic this[string name]
    {
      get
      {
        EventTopic topic;
        if (!_topics.TryGetValue(name, out topic))
        {
          topic = new EventTopic();
          _topics.Add(name, topic);
        }
        return topic;
      }
    }
  }

  public class EventTopic
  {
    public event EventHandler<EventArgs> Subscribers;

    /// <summary>
    /// This stub ignores workItem and scope and calls every handler. In CAB, the publication scope
    /// limits which work items' subscribers receive the event.
    /// </summary>
    public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
    {
      Subscribers?.Invoke(sender, e);
    }
  }
}

namespace Microsoft.Practices.CompositeUI.EventBroker
{
  public enum PublicationScope
  {
    Global,
    WorkItem,
    Descendants
  }
}
