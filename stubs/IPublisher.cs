// Stand-in for the NORVOLOR.Mustang.PubSub middleware: topics are shared in this process only.
namespace NORVOLOR.Mustang.PubSub.Publish
{
    using System;

    /// <summary>
    /// Publishes samples on one topic.
    /// </summary>
    public interface IPublisher<T> : IDisposable
    {
        /// <summary>
        /// Gets the id that every sample of this publisher carries as its PublicationId.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Hands the sample to every live subscriber of the topic before it returns.
        /// </summary>
        void Publish(T sample);
    }
}
