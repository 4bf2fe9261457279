using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using System.Runtime.Serialization;

namespace Obtanix.Settings
{
    /// <summary>
    /// The LogicManagerParameterValueCache caches values of a Logic Manager parameter, so that the values
    /// can be displayed without causing data access requests.
    /// </summary>
    [Serializable]
    class LogicManagerParameterValueCache : ILogicManagerParameterValueCache, IUpdateValue, ISerializable
    {
        /// <summary>
        /// The descriptor is kept so that the serialization constructor can restore it alongside
        /// the value.
        /// </summary>
        readonly LogicManagerDescriptor _descriptor;
        LogicManagerValue _value;
        bool _hasChanges;

        public LogicManagerParameterValueCache(LogicManagerDescriptor descriptor)
        {
            _descriptor = descriptor;
            // A new cache starts with a value built from the descriptor alone, and with HasChanges
            // false.
            _value = new LogicManagerValue(descriptor);
        }

        /// <summary>
        /// Only the descriptor and value are restored here, so a deserialized cache always starts
        /// with HasChanges false and with no event subscribers.
        /// </summary>
        protected LogicManagerParameterValueCache(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (LogicManagerDescriptor)info.GetValue("_descriptor", typeof(LogicManagerDescriptor));
            _value = (LogicManagerValue)info.GetValue("_value", typeof(LogicManagerValue));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_value", _value);
        }

        #region IParameterValueCache Members

        /// <summary>
        /// See comment in WriteValue
        /// </summary>
        public event Action ValueUpdated;

        /// <summary>
        /// Current cached Complex Expression value
        /// </summary>
        public LogicManagerValue Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Always returns null.  There is no session for offline editing.
        /// </summary>
        public ISession Session
        {
            // Offline editing has no session, so the getter always returns null and any attempt to
            // set one throws.
            get { return null; }
            set
            {
                throw new InvalidOperationException(
                    "The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Always returns false.  There is no connection for read to fail on.
        /// </summary>
        public bool IsReadRestricted
        {
            get { return false; }
        }

        /// <summary>
        /// Always returns false.  There is no connection for write to fail on.
        /// </summary>
        public bool IsWriteRestricted
        {
            get { return false; }
        }

        /// <summary>
        /// Don't do anything to the value, it is either base value or offline.
        /// </summary>
        public void BeUnvalued()
        { }

        /// <summary>
        /// Write a new value to the value cache.
        /// The given value is stored in the value cache,
        /// and HasChanges becomes true.
        /// Assumes the cache is not SyncStalled nor ReadStalled.
        /// </summary>
        /// <param name="value">The new value</param>
        /// <param name="writeFinished">Indicates the write finished</param>
        /// <param name="priority">Ignored.  Allows these interfaces to work on the ECM and PC.</param>
        /// <remarks>
        /// The above assumption is to reproduce current TRIGA behavior.  Trigs are
        /// currently not editable when the ECM is not in a connectable state.
        /// Implementing the synchronously stalled and
        /// read stalled states is low priority work. The behavior
        /// of the ECM with this cache is that the state of the value
        /// is not tracked.
        /// Furthermore, the user can't be viewing an array of TRIGs
        /// with each of them having been read as such ObjectInfo may be
        /// uninitialized, not mark the cache as ready to receive values, etc.
        /// </remarks>
        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished,
            int priority)
        {
            // Order matters: the value is stored first, so handlers of Changed, writeFinished and
            // ValueUpdated all see the new value.
            _value = value;
            // This is set on every write, even when the new value equals the old one.
            HasChanges = true;
            // Completion is reported as success right away, because nothing is sent to a device.
            if (writeFinished != null) writeFinished(true);
            IndicateValueUpdated();
        }

        /// <summary>
        /// Always returns true, since no device communication is needed.
        /// </summary>
        public bool WriteAllowed
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns false, since no device communication is used.
        /// When this is true, incoming data from the device is ignored.
        /// </summary>
        public bool IsWriting
        {
            get { return false; }
        }

        /// <summary>
        /// Does nothing, since there is no read to abort for this cache.
        /// </summary>
        public void AbortReadRequest()
        { }

        /// <summary>
        /// Does nothing, since there is no write to abort for this cache.
        /// </summary>
        public void AbortWriteRequest()
        { }

        #endregion

        #region ISettingCache Members

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            // Changed is raised on every assignment, not only when the flag flips, so calling
            // ClearChanges on an unchanged cache still notifies listeners.
            private set
            {
                _hasChanges = value;
                if (Changed != null)
                    Changed();
            }
        }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public event Action Changed;

        #endregion

        /// <summary>
        /// Notify listeners that the value has been updated.
        /// </summary>
        private void IndicateValueUpdated()
        {
            if (ValueUpdated != null)
            {
                ValueUpdated();
            }
        }


        #region IUpdateValue Members

        /// <summary>
        /// Raises ValueUpdated without touching the value or HasChanges; it only asks listeners to
        /// refresh.
        /// </summary>
        public void UpdateValue()
        {
            IndicateValueUpdated();
        }

        /// <summary>
        /// Ignore the priority.  This interface is used to allow this code
        /// to work on the ECM as well as the PC.
        /// </summary>
        /// <param name="priority"></param>
        public void UpdateValue( int priority )
        {
            // The priority has no meaning offline, so it is dropped.
            UpdateValue();
        }

        /// <summary>
        /// Part of the IUpdateValue interface, not used for offline editor
        /// </summary>
        public void UpdateValue(bool succeeded, TextValue value)
        {
        }

        /// <summary>
        /// Part of the IUpdateValue interface, not used for current ECMs
        /// </summary>
        public int GetReplySize
        {
            get { return 0; }
        }
        #endregion

    }
}
