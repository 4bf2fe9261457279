/*
 * Holds the elements of one array parameter in memory as strings, one slot per element of the
 * descriptor's array Size, with no device behind it. The constructor checks the length and every
 * element, converts the user value to device form through the array descriptor, and stores it
 * through WriteValues. WriteValues raises ValueUpdated and then sets HasChanges, which raises
 * Changed; ClearChanges resets the flag. Serialization keeps only the descriptor and the values,
 * so a deserialized cache starts with HasChanges false.
 */
namespace Obtanix.Settings
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Utility;

    [Serializable]
    internal class ArrayParameterValueCache : IArrayParameterValueCache, IUpdateValue, ISerializable
    {
        private string[] _values;
        private ParameterDescriptor _descriptor;
        private bool _hasChanges;

        /// <summary>
        /// Uses the descriptor's InitialValue; if that is null, every slot stays null and IsValued
        /// is false.
        /// </summary>
        public ArrayParameterValueCache(ParameterDescriptor descriptor) :
            this(descriptor, descriptor.InitialValue)
        {
        }

        public ArrayParameterValueCache(ParameterDescriptor descriptor, TextValue userValue)
        {
            _descriptor = descriptor;

            if (userValue != null)
            {
                // The length is checked before anything is allocated; for example, Size 4 with a
                // 3-element value throws an ArgumentException naming the parameter.
                if (this.Size != userValue.ElementCount)
                {
                    throw new ArgumentException(
                        descriptor.Name + ": " +
                        "Invalid Array value length. Expected is " +
                        
                        this.Size + " actual is " + userValue.ElementCount);
                }
            }

            _values = new string[this.Size];

            if (userValue != null)
            {
                foreach (TextValue element in userValue.Elements)
                {
                    // Every element is checked with CanParse before any conversion, so one failing
                    // element leaves nothing stored.
                    if (!_descriptor.CanParse(element))
                    {
                        throw new ArgumentException("Invalid value");
                    }
                }

                // The conversion from user to device form happens only here, so the strings stored
                // in _values are in device form.
                TextValue deviceValue = ((IArrayDescriptor)descriptor.DataTypeDescriptor).UserToDevice(userValue);
                // No handler can be attached yet, so no event reaches anyone, but HasChanges ends
                // up true for a cache built with a value.
                this.WriteValues(0, deviceValue.Elements, null, 250);
            }
        }

        [SuppressMessage("Gendarme.Rules.Design", "DoNotHideBaseClassMethodsRule", Justification = "Serialization")]
        protected ArrayParameterValueCache(SerializationInfo info, StreamingContext context)
        {
            // _hasChanges is not restored and keeps its default of false.
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
            _values = (string[])info.GetValue("_values", typeof(string[]));
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Bug in analysis")]
        [SuppressMessage("Gendarme.Rules.Security", "OverrideLinkDemandShouldBeEqualToBaseTypeRule", Justification = "Serialization")]
        [SuppressMessage("Gendarme.Rules.Design", "DoNotHideBaseClassMethodsRule", Justification = "Serialization")]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_values", _values);
        }

        public int Size
        {
            get
            {
                // Size is read from the descriptor on each call; the cast throws
                // InvalidCastException if the data type descriptor is not an IArrayDescriptor.
                return ((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size;
            }
        }

        public event Action ValueUpdated;

        public TextValue GetElementValue(uint index)
        {
            // An index at or past Size throws IndexOutOfRangeException.
            return new TextValue(_values[index]);
        }

        public bool IsValued
        {
            // Only the first slot is tested; a cache built without a value has every slot null.
            get { return (_values[0] != null); }
        }

        //---------------------------------------------------------------------
        // IParameterValueCache support
        //---------------------------------------------------------------------

        public TextValue TextValue
        {
            // Uses the invariant culture, so formatting does not depend on the machine's locale
            // settings.
            get { return new TextValue(_values, System.Globalization.CultureInfo.InvariantCulture); }
            set
            {
                // Copies without CanParse, ValueUpdated or HasChanges; a value longer than Size
                // throws after the slots that fit have been overwritten.
                for (int i = 0; i < value.ElementCount; i++)
                {
                    _values[i] = value[i].AsString();
                }
            }
        }

        public void BeUnvalued()
        {
        }

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        public bool WriteAllowed { get { return true; } }
        public bool IsWriting { get { return false; } }
        public bool IsMultiParameterArray { get { return false; } }
        public bool IsWriteRestricted { get { return false; } }
        public bool IsReadRestricted { get { return false; } }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished,
                         int priority,
                         object writeLock = null)
        {
            // beginIndex shifts the target; for example, beginIndex 2 with two values writes slots
            // 2 and 3.
            for (int i = 0; i < newValues.Length; i++)
            {
                _values[i + beginIndex] = newValues[i].AsString();
            }
            if (writeFinished != null)
            {
                // The callback always gets true, because an in-memory store cannot fail after
                // copying.
                writeFinished(true);
            }
            // The order is callback, then ValueUpdated, then Changed, since HasChanges is set
            // last.
            this.SignalValueUpdated();
            this.HasChanges = true;
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished,
                         int priority,
                         object writeLock = null)
        {
            // Every call throws; only WriteValues stores array data.
            throw new InvalidOperationException("Obtanix.Settings.ArrayParameterValueCache.WriteValues2 called.  This is not supported.");
        }

        //---------------------------------------------------------------------
        // IParameterValueCache implementation
        //---------------------------------------------------------------------

        private void SignalValueUpdated()
        {
            // The null check skips raising the event when nobody has subscribed.
            if (ValueUpdated != null)
            {
                ValueUpdated();
            }
        }

        public void UpdateValue()
        {
            // Raises ValueUpdated again without touching the stored values.
            this.SignalValueUpdated();
        }

        public void UpdateValue(int priority)
        {
            // The priority is ignored.
            this.UpdateValue();
        }

        public ISession Session
        {
            set
            {
                // The setter throws, and the getter returns null, so this cache never has a
                // session.
                throw new Exception("The method or operation is not implemented.");
            }
            get
            {
                return null;
            }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            private set
            {
                // Changed fires on every assignment, even when the flag does not change; for
                // example, calling ClearChanges twice raises it twice.
                _hasChanges = value;
                if (Changed != null)
                {
                    Changed();
                }
            }
        }

        public void ClearChanges()
        {
            this.HasChanges = false;
        }

        public event Action Changed;
    }
}
