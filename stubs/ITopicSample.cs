// Stand-in for the NORVOLOR.Mustang.PubSub middleware: topics are shared in this process only.
namespace NORVOLOR.Mustang.PubSub.Topics
{
    using System;

    /// <summary>
    /// One published sample and the id of the publisher that sent it.
    /// </summary>
    public interface ITopicSample<T>
    {
        T Sample { get; }

        Guid PublicationId { get; }
    }
}
