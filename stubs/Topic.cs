// Stand-in for the NORVOLOR.Mustang.PubSub middleware: topics are shared in this process only.
namespace NORVOLOR.Mustang.PubSub.Topics
{
    using System;
    using System.Collections.Generic;
    using NORVOLOR.Mustang.PubSub.Publish;
    using NORVOLOR.Mustang.PubSub.Subscribe;

    /// <summary>
    /// The process-wide registry of the live subscribers of each topic carrying samples of type T.
    /// </summary>
    internal static class Topic<T>
    {
        private static readonly object SyncLock = new object();

        private static readonly Dictionary<string, List<TopicSubscriber<T>>> Subscribers =
            new Dictionary<string, List<TopicSubscriber<T>>>();

        internal static void Add(TopicSubscriber<T> subscriber)
        {
            lock (SyncLock)
            {
                if (!Subscribers.TryGetValue(subscriber.Topic, out var list))
                {
                    Subscribers[subscriber.Topic] = list = new List<TopicSubscriber<T>>();
                }

                list.Add(subscriber);
            }
        }

        internal static void Remove(TopicSubscriber<T> subscriber)
        {
            lock (SyncLock)
            {
                if (Subscribers.TryGetValue(subscriber.Topic, out var list))
                {
                    list.Remove(subscriber);
                }
            }
        }

        /// <summary>
        /// Delivers on the calling thread, outside the lock, so handlers may subscribe or publish.
        /// </summary>
        internal static void Deliver(string topic, ITopicSample<T> sample)
        {
            TopicSubscriber<T>[] current;

            lock (SyncLock)
            {
                current = Subscribers.TryGetValue(topic, out var list) ? list.ToArray() : Array.Empty<TopicSubscriber<T>>();
            }

            foreach (var subscriber in current)
            {
                subscriber.Raise(sample);
            }
        }
    }

    internal sealed class TopicSample<T> : ITopicSample<T>
    {
        public TopicSample(T sample, Guid publicationId)
        {
            this.Sample = sample;
            this.PublicationId = publicationId;
        }

        public T Sample { get; }

        public Guid PublicationId { get; }
    }

    internal sealed class TopicPublisher<T> : IPublisher<T>
    {
        private readonly string topic;

        private bool disposed;

        public TopicPublisher(string topic)
        {
            this.topic = topic;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public void Publish(T sample)
        {
            ObjectDisposedException.ThrowIf(this.disposed, this);
            Topic<T>.Deliver(this.topic, new TopicSample<T>(sample, this.Id));
        }

        public void Dispose()
        {
            this.disposed = true;
        }
    }

    internal sealed class TopicSubscriber<T> : ISubscriber<T>
    {
        private volatile bool disposed;

        public TopicSubscriber(string topic)
        {
            this.Topic = topic;
            Topic<T>.Add(this);
        }

        public event EventHandler<ITopicSample<T>> SampleArrived;

        public string Topic { get; }

        public void Dispose()
        {
            this.disposed = true;
            Topic<T>.Remove(this);
        }

        /// <summary>
        /// Checks the flag too, since a delivery already under way holds this subscriber.
        /// </summary>
        internal void Raise(ITopicSample<T> sample)
        {
            if (!this.disposed)
            {
                this.SampleArrived?.Invoke(this, sample);
            }
        }
    }
}
