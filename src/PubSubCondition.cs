/*
 * Shares one condition's state across participants over a topic named by the condition's Name.
 * Setting CurrentState to a new value publishes the whole object and raises PropertyChanged. A
 * received sample with a different state updates the field and raises PropertyChanged without
 * publishing. All instances share one lazily created participant, and Dispose detaches the
 * instance from its topic.
 */
namespace NORVOLOR.Mustang.Interlocking
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using NORVOLOR.Mustang.PubSub.Domain;
    using NORVOLOR.Mustang.PubSub.Publish;
    using NORVOLOR.Mustang.PubSub.Subscribe;
    using NORVOLOR.Mustang.PubSub.Topics;

    public class PubSubCondition : ICondition, IDisposable
    {
        #region Fields

        /// <summary>
        /// Null until the first name-taking constructor runs; it is a separate field from
        /// DetectorCondition's participant.
        /// </summary>
        private static DomainParticipant participantInstance;

        /// <summary>
        /// Guards the create in ParticipantInstance, so only one participant is ever made.
        /// </summary>
        private static readonly object participantLock = new object();

        private readonly IPublisher<PubSubCondition> conditionPublisher;

        private readonly ISubscriber<PubSubCondition> conditionSubscriber;

        private EConditionState currentState;

        #endregion

        #region Properties

        /// <summary>
        /// Helper property to access the proxy.
        /// </summary>
        protected static DomainParticipant ParticipantInstance
        {
            get
            {
                // The lock keeps concurrent first constructions from each creating a participant.
                lock (participantLock)
                {
                    if (participantInstance == null)
                    {
                        participantInstance = DomainParticipant.CreateParticipant("NORVOLOR.Mustang.Interlocking");
                    }

                    return participantInstance;
                }
            }
        }

        public Guid ConditionId { get; }

        public string Name { get; }

        public EConditionState CurrentState
        {
            get
            {
                return this.currentState;
            }

            set
            {
                // An equal value returns early, so setting the same state again neither publishes
                // nor raises an event.
                if (this.currentState != value)
                {
                    this.currentState = value;
                    this.conditionPublisher?.Publish(this);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CurrentState)));
                }
            }
        }

        #endregion

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves publisher and subscriber null, so setting CurrentState then only raises
        /// PropertyChanged and Dispose does nothing.
        /// </summary>
        public PubSubCondition()
        {
        }

        public PubSubCondition(string name, Guid id)
        {
            this.Name = name;
            this.ConditionId = id;

            this.conditionPublisher = ParticipantInstance.GetPublisher<PubSubCondition>(this.Name);
            this.conditionSubscriber = ParticipantInstance.GetSubscriber<PubSubCondition>(this.Name);
            this.conditionSubscriber.SampleArrived += this.OnConditionSampleArrived;
        }

        /// <summary>
        /// Opens its own publisher and subscriber on the copy's topic and takes the copy's state by
        /// writing the field, so creating the copy publishes nothing.
        /// </summary>
        public PubSubCondition(PubSubCondition copy)
            : this(copy.Name, copy.ConditionId)
        {
            this.currentState = copy.CurrentState;
        }

        /// <summary>
        /// Stops hearing and publishing on the condition's topic.
        /// </summary>
        public void Dispose()
        {
            if (this.conditionSubscriber != null)
            {
                this.conditionSubscriber.SampleArrived -= this.OnConditionSampleArrived;
                this.conditionSubscriber.Dispose();
            }

            this.conditionPublisher?.Dispose();
        }

        private void OnConditionSampleArrived(object sender, ITopicSample<PubSubCondition> e)
        {
            // No publication id check is made here. A sample equal to the held state, including
            // this instance's own value if it is delivered back, changes nothing and raises no
            // event. Writing the field instead of using the setter keeps a received state from
            // being published again.
            if (this.currentState != e.Sample.CurrentState)
            {
                this.currentState = e.Sample.CurrentState;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CurrentState)));
            }
        }
    }
}
