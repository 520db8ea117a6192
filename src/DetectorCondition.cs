/*
 * Keeps one detector's insertion and safe states in step across participants over a
 * publish/subscribe topic named by the detector id. A local change through either setter stores
 * the value, publishes the whole object and raises PropertyChanged. A sample from another
 * publication updates the fields directly and raises PropertyChanged without publishing, so a
 * received value is not sent back out. Each instance also owns a PubSubCondition on the topic
 * "<id>.Interlock", and all instances share one lazily created domain participant.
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

    /// <summary>
    /// A detector condition representation.
    /// </summary>
    public class DetectorCondition : IDetectorCondition, IDisposable
    {
        #region Fields

        private readonly string detectorId;

        private readonly ICondition interlockCondition;

        /// <summary>
        /// Holds the current detector insertion state.
        /// </summary>
        private EDetectorInsertionState insertionState;

        /// <summary>
        /// Holds the current detector interlock state.
        /// </summary>
        private EDetectorSafeState safeState;

        /// <summary>
        /// Shared by every DetectorCondition in the process, and null until ParticipantInstance is
        /// first read by the constructor that takes an id.
        /// </summary>
        private static DomainParticipant participantInstance;

        /// <summary>
        /// Guards the create in ParticipantInstance, so only one participant is ever made.
        /// </summary>
        private static readonly object participantLock = new object();

        /// <summary>
        /// Null when the parameterless constructor is used, so the setters then only raise
        /// PropertyChanged. Its Id is what OnConditionSampleArrived compares to recognise this
        /// instance's own samples.
        /// </summary>
        private readonly IPublisher<DetectorCondition> conditionPublisher;

        private readonly ISubscriber<DetectorCondition> conditionSubscriber;

        #endregion

        #region Properties

        /// <summary>
        /// Helper property to access the proxy.
        /// </summary>
        protected static DomainParticipant ParticipantInstance
        {
            get
            {
                // Without the lock, two threads constructing detectors at once could both see null
                // and each create a participant.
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

        public string DetectorId => this.detectorId;

        /// <summary>
        /// Gets or sets the detector insertion state.
        /// </summary>
        public EDetectorInsertionState InsertionState
        {
            get => this.insertionState;

            set
            {
                // An equal value returns early, so setting the same state twice neither publishes
                // nor raises an event; SafeState follows the same rule.
                if (this.insertionState != value)
                {
                    this.insertionState = value;
                    this.OnPropertyChanged(nameof(this.InsertionState));
                }
            }
        }

        public ICondition InterlockCondition => this.interlockCondition;

        public EDetectorSafeState SafeState
        {
            get => this.safeState;

            set
            {
                if (this.safeState != value)
                {
                    this.safeState = value;
                    this.OnPropertyChanged(nameof(this.SafeState));
                }
            }
        }

        #endregion

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public DetectorCondition()
        {
        }

        public DetectorCondition(string detectorId)
        {
            // For detector id "D1" the linked condition's name and topic is "D1.Interlock". Its
            // Guid is new per instance, so two instances for the same id get different
            // ConditionIds.
            var conditionName = $"{detectorId}.Interlock";

            this.detectorId = detectorId;
            this.interlockCondition = new PubSubCondition(conditionName, Guid.NewGuid());

            this.conditionPublisher = ParticipantInstance.GetPublisher<DetectorCondition>(this.detectorId);
            this.conditionSubscriber = ParticipantInstance.GetSubscriber<DetectorCondition>(this.detectorId);
            // The handler is attached last, so the publisher it reads for its Id is already set
            // when a sample can arrive.
            this.conditionSubscriber.SampleArrived += this.OnConditionSampleArrived;
        }

        /// <summary>
        /// Stops hearing and publishing on the detector's topic, and releases the linked condition.
        /// </summary>
        public void Dispose()
        {
            if (this.conditionSubscriber != null)
            {
                this.conditionSubscriber.SampleArrived -= this.OnConditionSampleArrived;
                this.conditionSubscriber.Dispose();
            }

            this.conditionPublisher?.Dispose();
            (this.interlockCondition as IDisposable)?.Dispose();
        }

        private void OnConditionSampleArrived(object sender, ITopicSample<DetectorCondition> e)
        {
            // Samples carrying this instance's own publication id are skipped. Other samples write
            // the fields directly instead of going through the setters, because the setters would
            // publish the received state again.
            if (this.conditionPublisher.Id != e.PublicationId)
            {
                if (this.insertionState != e.Sample.InsertionState)
                {
                    this.insertionState = e.Sample.InsertionState;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.InsertionState)));
                }

                if (this.safeState != e.Sample.SafeState)
                {
                    this.safeState = e.Sample.SafeState;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SafeState)));
                }
            }
        }

        /// <summary>
        /// Handles observed property changes.
        /// </summary>
        /// <param name="property">The property that was changed.</param>
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            // Callers pass the name explicitly with nameof, so the CallerMemberName default only
            // applies to a bare call. A null or empty name does nothing, not even publishing.
            if (!string.IsNullOrEmpty(property))
            {
                this.conditionPublisher?.Publish(this);
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
