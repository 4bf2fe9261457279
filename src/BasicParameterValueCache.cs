namespace Obtanix.Settings
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.Serialization;
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Utility;

    /// <summary>
    /// Cache for basic parameters.
    /// </summary>
    [Serializable]
    public class BasicParameterValueCache : IBasicParameterValueCache, IUpdateValue, ISerializable
    {
        /// <summary>
        /// The descriptor decides how values are parsed and formatted, and it is serialized
        /// together with the value.
        /// </summary>
        private ParameterDescriptor _descriptor;
        /// <summary>
        /// Null means unvalued; otherwise it holds the formatted text written last.
        /// </summary>
        private string _value;
        private bool _hasChanges;

        /// <summary>
        /// Initializes a new instance of the BasicParameterValueCache class.
        /// </summary>
        /// <param name="descriptor">Parameter descriptor.</param>
        public BasicParameterValueCache(ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;

            // Writing the initial value sets HasChanges, so a fresh cache starts out dirty until
            // ClearChanges is called.
            if (_descriptor.InitialValue != null)
            {
                // no write finished delegate needed, generate packet only in
                // connected setting sets
                this.WriteValue(_descriptor.InitialValue, null);
            }
        }

        /// <summary>
        /// Initializes a new instance of the BasicParameterValueCache class.
        /// </summary>
        /// <param name="descriptor">Parameter descriptor.</param>
        /// <param name="value">Parameter value.</param>
        public BasicParameterValueCache(ParameterDescriptor descriptor, TextValue value)
        {
            // Unlike the one-argument constructor, this one stores the value directly, so
            // HasChanges stays false and no events are raised; a null value leaves the cache
            // unvalued.
            _descriptor = descriptor;

            if (value != null)
            {
                if (!_descriptor.CanParse(value))
                {
                    throw new ArgumentException("Invalid value: " + value.ToString());
                }

                // Transform the value into string since array cannot be printed
                if (_descriptor.DataTypeDescriptor is INumericDescriptor)
                {
                    // Numeric values are normalized with the invariant culture, so the saved text
                    // is the same on any machine locale.
                    _value = ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(value, null, CultureInfo.InvariantCulture);
                }
                else
                {
                    _value = value.AsString();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the BasicParameterValueCache class.
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming Context.</param>
        [SuppressMessage("Gendarme.Rules.Design", "DoNotHideBaseClassMethodsRule", Justification = "Serialization")]
        protected BasicParameterValueCache(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            // GetString returns null for a null stored value, so an unvalued cache round-trips as
            // unvalued; HasChanges and subscribers are not restored.
            _value = info.GetString("_value");
        }

        /// <summary>
        /// Serialization method.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Bug in analysis")]
        [SuppressMessage("Gendarme.Rules.Security", "OverrideLinkDemandShouldBeEqualToBaseTypeRule", Justification = "Serialization")]
        [SuppressMessage("Gendarme.Rules.Design", "DoNotHideBaseClassMethodsRule", Justification = "Serialization")]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_value", _value);
        }

        /// <summary>
        /// Event signaling a value update.
        /// </summary>
        public event Action ValueUpdated;

        /// <summary>
        /// User value of parameter.
        /// </summary>
        public TextValue TextValue
        {
            get
            {
                if (_value != null)
                {
                    // A new TextValue is built on each read; callers never get the stored string
                    // itself.
                    return new TextValue(_value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether parameter is existing.
        /// </summary>
        public bool IsValued
        {
            get { return (_value != null); }
        }

        /// <summary>
        /// Sets parameter unvalued?
        /// </summary>
        public void BeUnvalued()
        {
        }

        /// <summary>
        /// Aborts pending read request.
        /// </summary>
        public void AbortReadRequest()
        {
        }

        /// <summary>
        /// Aborts ongoing parameter write sequence.
        /// </summary>
        public void AbortWriteRequest()
        {
        }

        /// <summary>
        /// Gets a value indicating whether parameter write sequence is ongoing.
        /// </summary>
        public bool IsWriting { get { return false; } }

        /// <summary>
        /// Writes new value for parameter to caller.
        /// </summary>
        /// <param name="value">New value.</param>
        /// <param name="writeFinished">Write finished delegate.</param>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
            // 250 is only passed through; the overload below ignores priority and writeLock.
            this.WriteValue(value, writeFinished, 250, null);
        }

        /// <summary>
        /// Writes parameter to caller.
        /// </summary>
        /// <param name="value">Parameter value.</param>
        /// <param name="writeFinished">Write finished delegate.</param>
        /// <param name="priority">Caller priority.</param>
        /// <param name="writeLock">Write lock object.</param>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished,
                         int priority,
                         object writeLock = null)
        {
            // Validation happens before anything is stored, so a value that fails parsing leaves
            // the old value, the flag and the listeners untouched.
            if (!_descriptor.CanParse(value))
            {
                throw new ArgumentException("Value could not be parsed by descriptor.");
            }

            // Transform the value into string since array cannot be printed
            if (_descriptor.DataTypeDescriptor is INumericDescriptor)
            {
                _value = ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(value, null, CultureInfo.InvariantCulture);
            }
            else
            {
                _value = value.AsString();
            }

            // Event order is ValueUpdated, then the write-finished callback, then Changed through
            // HasChanges; listeners that read HasChanges during the first two still see its
            // previous value.
            IndicateValueUpdated();
            this.IndicateWriteFinished(writeFinished);
            // Set even when the new value matches the old one, so any write marks the cache as
            // changed.
            this.HasChanges = true;
        }

        private void IndicateWriteFinished(WriteFinishedDelegate writeFinished)
        {
            if (writeFinished != null)
            {
                writeFinished(true);
            }
        }

        /// <summary>
        /// Writes parameter to caller.
        /// </summary>
        /// <param name="value">Parameter value.</param>
        /// <param name="writeFinished">Write finished delegate.</param>
        /// <param name="priority">Caller priority.</param>
        /// <param name="writeLock">Write lock object.</param>
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished,
                         int priority,
                         object writeLock = null)
        {
            throw new InvalidOperationException("Obtanix.Settings.BasicParameterValueCache.WriteValue2 called.  This is not supported.");
        }

        /// <summary>
        /// True if write is allowed.
        /// </summary>
        public bool WriteAllowed { get { return true; } }

        /// <summary>
        /// True if read is restricted.
        /// </summary>
        public bool IsReadRestricted { get { return false; } }

        /// <summary>
        /// True if write is restricted.
        /// </summary>
        public bool IsWriteRestricted { get { return false; } }

        /// <summary>
        /// Writes a new device value to this cache; not supported.
        /// </summary>
        /// <param name="succeeded">Success status.</param>
        /// <param name="value">Value to store.</param>
        public void ReadValueFinished(bool succeeded, TextValue value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets or sets session for parameter access.
        /// </summary>
        public ISession Session
        {
            get
            {
                return null;
            }
            set
            {
                throw new InvalidOperationException("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Clone of object.
        /// </summary>
        public IBasicParameterValueCache Clone()
        {
            // The copy starts with HasChanges false and no subscribers. If _value is null the
            // TextValue passed still holds null, and whether that works depends on CanParse in the
            // constructor; the original's IsValued is not checked here.
            return new BasicParameterValueCache(_descriptor, new TextValue(_value));
        }

        //---------------------------------------------------------------------
        // IParameterValueCache implementation
        //---------------------------------------------------------------------

        private void IndicateValueUpdated()
        {
            if (ValueUpdated != null)
            {
                ValueUpdated();
            }
        }

        public void UpdateValue()
        {
            IndicateValueUpdated();
        }

        /// <summary>
        /// Priority is ignored offline; it only raises ValueUpdated.
        /// </summary>
        public void UpdateValue(int priority)
        {
            this.UpdateValue();
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            // Only writes and ClearChanges can change the flag, and each assignment raises Changed
            // whether or not the value actually changed.
            private set
            {
                _hasChanges = value;
                if (Changed != null)
                {
                    Changed();
                }
            }
        }

        /// <summary>
        /// Intended to be called after the settings are saved; it raises Changed even if the flag
        /// was already false.
        /// </summary>
        public void ClearChanges()
        {
            this.HasChanges = false;
        }

        public event Action Changed;
    }
}
