// Stand-in for the NORVOLOR.Mustang.PubSub middleware: topics are shared in this process only.
namespace NORVOLOR.Mustang.PubSub.Subscribe
{
    using System;
    using NORVOLOR.Mustang.PubSub.Topics;

    /// <summary>
    /// Hears the samples published on one topic until disposed.
    /// </summary>
    public interface ISubscriber<T> : IDisposable
    {
        event EventHandler<ITopicSample<T>> SampleArrived;
    }
}
