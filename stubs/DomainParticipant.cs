// Stand-in for the NORVOLOR.Mustang.PubSub middleware: topics are shared in this process only.
namespace NORVOLOR.Mustang.PubSub.Domain
{
    using System;
    using System.Collections.Generic;
    using NORVOLOR.Mustang.PubSub.Publish;
    using NORVOLOR.Mustang.PubSub.Subscribe;
    using NORVOLOR.Mustang.PubSub.Topics;

    /// <summary>
    /// Hands out publishers and subscribers on named topics, which every participant in the process
    /// shares, and releases them when disposed.
    /// </summary>
    public sealed class DomainParticipant : IDisposable
    {
        #region Fields

        private readonly object syncLock = new object();

        private readonly List<IDisposable> handedOut = new List<IDisposable>();

        #endregion

        private DomainParticipant()
        {
        }

        /// <summary>
        /// Creates a participant; the name is not needed in a single process.
        /// </summary>
        /// <param name="name">The participant name.</param>
        /// <returns>The new participant.</returns>
        public static DomainParticipant CreateParticipant(string name)
        {
            return new DomainParticipant();
        }

        public IPublisher<T> GetPublisher<T>(string topic)
        {
            return this.HandOut(new TopicPublisher<T>(topic));
        }

        public ISubscriber<T> GetSubscriber<T>(string topic)
        {
            return this.HandOut(new TopicSubscriber<T>(topic));
        }

        /// <summary>
        /// Disposes every publisher and subscriber handed out; a second call finds none left.
        /// </summary>
        public void Dispose()
        {
            List<IDisposable> released;

            lock (this.syncLock)
            {
                released = new List<IDisposable>(this.handedOut);
                this.handedOut.Clear();
            }

            released.ForEach(d => d.Dispose());
        }

        private TItem HandOut<TItem>(TItem item)
            where TItem : IDisposable
        {
            lock (this.syncLock)
            {
                this.handedOut.Add(item);
            }

            return item;
        }
    }
}
