/*
 * Tracks the detector conditions known to this process and keeps them in step with other
 * participants over the "DetectorId" topic, which carries the complete list of ids. Local adds and
 * removes change the list under syncLock and publish the full remaining id list. They raise
 * DetectorsChanged only after the lock is released. A received list is treated as the whole set:
 * ids not yet held get a new DetectorCondition, and held ids missing from it are removed and
 * disposed.
 */
namespace NORVOLOR.Mustang.Interlocking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NORVOLOR.Mustang.PubSub.Domain;
    using NORVOLOR.Mustang.PubSub.Publish;
    using NORVOLOR.Mustang.PubSub.Subscribe;
    using NORVOLOR.Mustang.PubSub.Topics;

    public sealed class DetectorManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// Guards currentDetectors, which both public methods and the subscriber callback change.
        /// </summary>
        private readonly object syncLock;

        private readonly List<IDetectorCondition> currentDetectors;

        private DomainParticipant domainParticipant;

        private IPublisher<List<string>> idPublisher;

        private ISubscriber<List<string>> idSubscriber;
        #endregion Fields

        #region Constructors

        public DetectorManager()
        {
            this.syncLock = new object();
            this.currentDetectors = new List<IDetectorCondition>();

            this.domainParticipant = DomainParticipant.CreateParticipant("NORVOLOR.Mustang.Interlocking");
            this.idPublisher = this.domainParticipant.GetPublisher<List<string>>("DetectorId");
            this.idSubscriber = this.domainParticipant.GetSubscriber<List<string>>("DetectorId");
            this.idSubscriber.SampleArrived += this.OnIdSubscriberSampleArrived;
        }

        #endregion Constructors

        #region events

        public event EventHandler DetectorsChanged;

        #endregion events

        public IReadOnlyList<IDetectorCondition> Detectors
        {
            get
            {
                lock (this.syncLock)
                {
                    // Returns a copy made under the lock, so callers can enumerate it while
                    // samples or other threads change the list.
                    return new List<IDetectorCondition>(this.currentDetectors);
                }
            }
        }

        #region Event Handlers

        private void OnIdSubscriberSampleArrived(object sender, ITopicSample<List<string>> sample)
        {
            bool detectorsChanged = false;

            lock (this.syncLock)
            {
                // Once an id is added it is found on later iterations, so a duplicate id in the
                // sample yields only one condition.
                foreach (string newId in sample.Sample)
                {
                    if (this.currentDetectors.Find(d => d.DetectorId == newId) == null)
                    {
                        this.currentDetectors.Add(new DetectorCondition(newId));
                        detectorsChanged = true;
                    }
                }

                // Example: the manager holds A and B and receives B and C. C is added above, A
                // lands in dropped and is removed and disposed, and one DetectorsChanged follows.
                var dropped = this.currentDetectors.FindAll(d => !sample.Sample.Contains(d.DetectorId));

                if (this.currentDetectors.RemoveAll(dropped.Contains) > 0)
                {
                    detectorsChanged = true;
                }

                dropped.ForEach(d => (d as IDisposable)?.Dispose());
            }

            // Raised outside the lock, so handlers that read Detectors or call back into the
            // manager run without this thread holding syncLock.
            if (detectorsChanged)
            {
                this.DetectorsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// Registers the detector condition.
        /// </summary>
        /// <param name="detectorId">The detector identifier.</param>
        /// <returns>Returns the detector condition created.</returns>
        public IDetectorCondition AddDetectorCondition(string detectorId)
        {
            IDetectorCondition detectorCondition = null;
            bool detectorsChanged = false;

            lock (this.syncLock)
            {
                // An id already held returns the existing condition with no publish and no event,
                // so repeated calls make no further change.
                detectorCondition = this.currentDetectors.Find(d => d.DetectorId == detectorId);

                if (detectorCondition == null)
                {
                    detectorCondition = new DetectorCondition(detectorId);
                    this.currentDetectors.Add(detectorCondition);
                    detectorsChanged = true;
                    // The whole list is published rather than just the new id, because receivers
                    // drop every id the list lacks.
                    this.idPublisher.Publish(
                        this.currentDetectors.Select(d => d.DetectorId).ToList());
                }
            }

            if (detectorsChanged)
            {
                this.DetectorsChanged?.Invoke(this, EventArgs.Empty);
            }

            return detectorCondition;
        }

        /// <summary>
        /// Removes the detector from the list.
        /// </summary>
        /// <param name="detectorId">The detector identifier.</param>
        public void RemoveDetectorCondition(string detectorId)
        {
            IDetectorCondition detectorCondition = null;

            lock (this.syncLock)
            {
                detectorCondition = this.currentDetectors.Find(d => d.DetectorId == detectorId);

                if (detectorCondition != null)
                {
                    this.currentDetectors.Remove(detectorCondition);
                    (detectorCondition as IDisposable)?.Dispose();
                    // Publishing the remaining list makes receiving managers drop this id and
                    // dispose their own condition for it.
                    this.idPublisher.Publish(
                        this.currentDetectors.Select(d => d.DetectorId).ToList());
                }
            }

            // A non-null condition here means one was found and removed. An unknown id changes
            // nothing and raises no event.
            if (detectorCondition != null)
            {
                this.DetectorsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            // Each field is nulled after disposal, so a second Dispose call does nothing.
            this.idPublisher?.Dispose();
            this.idPublisher = null;

            if (this.idSubscriber != null)
            {
                // Unhooking before disposing stops further samples from reaching the handler.
                this.idSubscriber.SampleArrived -= this.OnIdSubscriberSampleArrived;
                this.idSubscriber.Dispose();
                this.idSubscriber = null;
            }

            this.domainParticipant?.Dispose();
            this.domainParticipant = null;
        }

        #endregion Public Methods
    }
}
