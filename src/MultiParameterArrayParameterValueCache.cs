using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Value cache for array parameters stored as multiple individual parameters in the SQL
    /// database.
    ///
    /// Not threadsafe.  Currently assumes all calls to it are done in a single application thread
    /// context.
    /// </summary>
    [Serializable]
    internal class MultiParameterArrayParameterValueCache : IArrayParameterValueCache, IUpdateValue, System.Runtime.Serialization.ISerializable
    {
        private IBasicParameter[] _parameters;
        readonly ParameterDescriptor _descriptor;
        bool _hasChanges;

        /// <summary>
        /// With no explicit value, the elements start from the array descriptor's InitialValue.
        /// </summary>
        public MultiParameterArrayParameterValueCache(ParameterDescriptor descriptor,
            IParameterDocument paramDoc)
            : this(descriptor, paramDoc, descriptor.InitialValue)
        {}
        
        public MultiParameterArrayParameterValueCache(ParameterDescriptor descriptor,
            IParameterDocument paramDoc, TextValue value)
        {
            _descriptor = descriptor;
            
            InitializeParameters(paramDoc, value);
        }

        /// <summary>
        /// This constructor is not for SID use.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="parameters"></param>
        internal MultiParameterArrayParameterValueCache(ParameterDescriptor descriptor,
            IBasicParameter[] parameters)
        {
            _descriptor = descriptor;
            _parameters = parameters;
        }

        /// <summary>
        /// HasChanges is not serialized, so a deserialized cache always starts with no changes and
        /// with no event subscribers.
        /// </summary>
        protected MultiParameterArrayParameterValueCache(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _parameters = (IBasicParameter[])info.GetValue("_parameters", typeof(IBasicParameter[]));
            _descriptor = (ParameterDescriptor)info.GetValue("_descriptor", typeof(ParameterDescriptor));
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("_parameters", _parameters);
            info.AddValue("_descriptor", _descriptor);
        }

        private void InitializeParameters(IParameterDocument paramDoc, TextValue initialValue)
        {
            // The array holds Size slots, so ElementDescriptors must not yield more than Size
            // entries, or the index below overflows the array.
            _parameters = new IBasicParameter[Size];
            int id = 0;

            // A read-only array keeps the whole-array limits for every element; a writable one
            // gets per-element limits derived from them.
            RangeLimitDescriptor maxRange = _descriptor.Maximum;
            RangeLimitDescriptor minRange = _descriptor.Minimum;
            // Every element parameter gets the Hidden() form of the array's access.
            AccessType accessType = _descriptor.Access.Hidden();
            foreach (MultiParamArrayElementDescriptor elemDesc in DataTypeDescriptor.ElementDescriptors)
            {
                if (!_descriptor.IsReadOnly)
                {
                    minRange = DataTypeDescriptor.ElementRangeLimit(_descriptor.Minimum);
                    maxRange = DataTypeDescriptor.ElementRangeLimit(_descriptor.Maximum);
                }

                // Element names are the escaped array name plus the index, e.g. "Foo[0]" and
                // "Foo[1]".
                string name = _descriptor.Name.EscapedName + "[" + id + "]";

                ParameterDescriptor paramDesc = new ParameterDescriptor(name,
                    elemDesc.CommunicationProperties, null,
                    accessType, elemDesc.DataType, _descriptor.ReadSecurityLevel,
                    _descriptor.WriteSecurityLevel, DataTypeDescriptor.ElementInitialValue(initialValue, id),
                    minRange, maxRange, null, null, elemDesc.NonVolatileGroupId);

                // The element parameter is looked up in the document from the built descriptor; a
                // null result aborts construction.
                _parameters[id] = (IBasicParameter)paramDoc.Parameter(paramDesc);
                if (_parameters[id] == null)
                {
                    throw new Exception(
                        "Inner parameter " + paramDesc.Name + " could not be found.");
                }
                id++;
            }
        }

        public int Size
        {
            get { return DataTypeDescriptor.Size; }
        }

        /// <summary>
        /// Convenient accessor to the descriptors data type cast as a multi parameter array.
        /// </summary>
        private MultiParameterArrayDescriptor DataTypeDescriptor
        {
            get
            {
                return (MultiParameterArrayDescriptor)_descriptor.DataTypeDescriptor;
            }
        }

        /// <summary>
        /// This event occurs when any of the contained parameters' values are updated.
        /// </summary>
        public event Action ValueUpdated;

        /// <summary>
        /// Not currently used with SID
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public TextValue GetElementValue(uint index)
        {
            return TextValues[index];
        }

        /// <summary>
        /// Returns or sets the values of all the inner values as a text value.
        /// </summary>
        public TextValue TextValue
        {
            // A new TextValue snapshot is built on each read, so changing it does not write back
            // to the elements.
            get { return new TextValue(TextValues); }
            set
            {
                // The value must have at least Size entries. Each element is written on its own,
                // so an exception part way through leaves the earlier elements already written.
                // HasChanges is not set here.
                for (int i = 0; i < Size; i++)
                {
                    _parameters[i].WriteValue(value[i], null, null);
                }
            }
        }

        TextValue[] TextValues
        {
            get
            {
                // ConvertAll keeps the order, so entry i is the text of element i.
                return Array.ConvertAll(_parameters, delegate(IBasicParameter param)
                {
                    return param.TextValue;
                });
            }
        }

        /// <summary>
        /// A multi parameter array is considered valued if all of its inner
        /// parameters are valued.
        /// </summary>
        public bool IsValued
        {
            get
            {
                // An empty array counts as valued.
                foreach (IBasicParameter p in _parameters)
                    if (!p.IsValued)
                        return false;
                return true;
            }
        }

        public void BeUnvalued()
        {
        }

        #region IParameterValueCache Members

        public void AbortReadRequest()
        { }

        public void AbortWriteRequest()
        { }

        #endregion

        #region IImmediateFeedbackValueCache Members

        /// <summary>
        /// This method returns true because for a single device, array or not is
        /// written atomically so a single value cache can write immediately.
        /// </summary>
        public bool WriteAllowed
        {
            get { return true; }
        }

        /// <summary>
        /// Does not apply for Offline Editor, always returns false.
        /// </summary>
        public bool IsWriting
        {
            get { return false; }
        }

        /// <summary>
        /// TRUE if this is a multi-parameter array, which is always true.
        /// </summary>
        public bool IsMultiParameterArray
        {
            get { return true; }
        }


        /// <summary>
        /// Called when any of the parameter elements are written.
        /// If the parameter value has not already been stored to off device persistence
        /// we need to delete and/or insert the new value set.
        /// </summary>
        /// <param name="beginIndex">Not used, only here so
        /// this function matches <see cref="BasicParameter"/>'s signature.
        /// This can be extended in the future if need be.</param>
        /// <param name="newValues">The text value to write.  Not allowed to be null.
        /// Also, the parameter array must be non-zero length.</param>
        /// <param name="writeFinished">Called when the parameter write finishes,
        /// can be null.</param>
        /// <param name="priority">Currently only used on Cat18 devices. Ignored by offline editor.</param>
        /// <param name="writeLock">Optional, unused by CAN32 parameter value caches
        /// lock to guarantee that writes to the device remain atomic.</param>
        public void WriteValues(uint beginIndex, TextValue[] newValues,
            WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // beginIndex + i must stay below Size. Elements are written one at a time, so a parse
            // failure leaves the earlier ones written and HasChanges unchanged.
            for (uint i = 0; i < newValues.Length; i++)
            {
                // Each entry is checked against the whole array's descriptor, not against the
                // element descriptor.
                if (!_descriptor.CanParse(newValues[i]))
                    throw new ArgumentException("Value could not be parsed by descriptor.");
                _parameters[beginIndex + i].WriteValue(newValues[i], null, writeLock);
            }
            // The caller is told the write succeeded before HasChanges is raised.
            if (writeFinished != null)
                writeFinished(true);
            // This is set even when newValues is empty.
            HasChanges = true;
        }

        /// <summary>
        /// This function should not be called for the multi parameter array value cache
        /// as it is not supported for (Cat18) ECMs.
        /// </summary>
        /// <param name="beginIndex"></param>
        /// <param name="newValues"></param>
        /// <param name="writeFinished"></param>
        /// <param name="priority"></param>
        /// <param name="writeLock"></param>
        public void WriteValues2( uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null )
        {
            throw new InvalidOperationException(
                 "Obtanix.Settings.ArrayParameterValueCache.WriteValues2 called.  This is not supported." );
        }


     
        #endregion

        #region ISettingCache Members


        public DataAccess.ISession Session
        {
            get
            {
                return null;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public bool IsReadRestricted
        {
            get { return false; }
        }

        public bool IsWriteRestricted
        {
            get { return false; }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            private set
            {
                // Changed is raised on every assignment, including a ClearChanges call when
                // nothing changed.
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

        public void UpdateValue()
        {
            // With no subscribers this returns quietly.
            if (ValueUpdated == null)
                return;
            ValueUpdated();
        }

        /// <summary>
        /// Ignore the priority.  This interface is used to allow this code
        /// to work on the ECM as well as the PC.
        /// </summary>
        /// <param name="priority"></param>
        public void UpdateValue( int priority )
        {
            UpdateValue();
        }
    }
}
