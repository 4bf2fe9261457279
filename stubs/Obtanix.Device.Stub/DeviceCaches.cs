// Part of the stand-in for a device (see DeviceStandIn.cs): its value caches. Not a real device.
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DeviceStub
{
    /// <summary>
    /// One parameter's value in the stand-in device: the value the device stores, and the value
    /// last read from it (null, unvalued, until a read is answered). Reads and writes queue on the
    /// device and take effect when it answers them.
    /// </summary>
    internal class DeviceCache<T> : IParameterValueCache where T : class
    {
        private readonly DeviceStandIn _device;
        private readonly ParameterName _name;
        private T _stored;

        public DeviceCache(DeviceStandIn device, ParameterName name, T stored)
        {
            _device = device;
            _name = name;
            _stored = stored;
        }

        public event Action ValueUpdated;

        protected T StoredValue { get { return _stored; } }
        protected T ReadValue { get; private set; }
        public bool IsValued { get { return ReadValue != null; } }

        /// <summary>
        /// Whether a write reached the device since ClearChanges.
        /// </summary>
        public bool HasChanges { get; private set; }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public void UpdateValue()
        {
            UpdateValue(250);
        }

        /// <summary>
        /// Queues a read; a refused read leaves the cache unvalued, and ValueUpdated follows either way.
        /// </summary>
        public void UpdateValue(int priority)
        {
            _device.Enqueue(this, false, delegate
            {
                ReadValue = _device.Refuses(false, _name) ? null : _stored;
                RaiseValueUpdated();
            });
        }

        /// <summary>
        /// Queues a write of the stored value changed as given; a refused write changes nothing.
        /// </summary>
        protected void Write(Func<T, T> change, WriteFinishedDelegate writeFinished)
        {
            _device.Enqueue(this, true, delegate
            {
                bool succeeded = !_device.Refuses(true, _name);
                if (succeeded)
                {
                    _stored = change(_stored);
                    ReadValue = _stored;
                    HasChanges = true;
                }
                if (writeFinished != null)
                {
                    writeFinished(succeeded);
                }
                if (succeeded)
                {
                    RaiseValueUpdated();
                }
            });
        }

        /// <summary>
        /// Drops this cache's writes that the device has not answered; their callbacks never come.
        /// </summary>
        public void AbortWriteRequest()
        {
            _device.DropWrites(this);
        }

        private void RaiseValueUpdated()
        {
            if (ValueUpdated != null)
            {
                ValueUpdated();
            }
        }

        /// <summary>
        /// The stored value as text.
        /// </summary>
        public override string ToString()
        {
            return _stored == null ? null : _stored.ToString();
        }
    }

    internal class BasicDeviceCache : DeviceCache<TextValue>, IBasicParameterValueCache
    {
        public BasicDeviceCache(DeviceStandIn device, ParameterDescriptor descriptor)
            : base(device, descriptor.Name, descriptor.InitialValue)
        {
        }

        public TextValue TextValue { get { return ReadValue; } }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            Write(old => value, writeFinished);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            Write(old => value, writeFinished);
        }
    }

    internal class ArrayDeviceCache : DeviceCache<TextValue>, IArrayParameterValueCache
    {
        private readonly int _size;

        public ArrayDeviceCache(DeviceStandIn device, ParameterDescriptor descriptor)
            : base(device, descriptor.Name, descriptor.InitialValue)
        {
            _size = ((IArrayDescriptor)descriptor.DataTypeDescriptor).Size;
        }

        public int Size { get { return _size; } }
        public TextValue TextValue { get { return ReadValue; } }

        /// <summary>
        /// Replaces the elements from beginIndex on with the new values.
        /// </summary>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            Write(old =>
            {
                TextValue[] elements = old == null ? new TextValue[_size] : (TextValue[])old.Elements.Clone();
                Array.Copy(newValues, 0, elements, beginIndex, newValues.Length);
                return new TextValue(elements);
            }, writeFinished);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }
    }

    internal class StructureDeviceCache : DeviceCache<TextValue>, IStructureParameterValueCache
    {
        public StructureDeviceCache(DeviceStandIn device, StructureParameterDescriptor descriptor)
            : base(device, descriptor.Name, descriptor.InitialValue)
        {
        }

        public TextValue TextValue { get { return ReadValue; } }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            Write(old => value, writeFinished);
        }
    }

    internal class LogicManagerDeviceCache : DeviceCache<LogicManagerValue>, ILogicManagerParameterValueCache
    {
        public LogicManagerDeviceCache(DeviceStandIn device, LogicManagerDescriptor descriptor)
            : base(device, descriptor.Name, new LogicManagerValue(descriptor))
        {
        }

        public LogicManagerValue Value { get { return ReadValue; } }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            Write(old => value, writeFinished);
        }

        /// <summary>
        /// The stored fields between braces, separated by commas.
        /// </summary>
        public override string ToString()
        {
            var fields = Enum.GetValues(typeof(LogicFieldEnumerator)).Cast<LogicFieldEnumerator>();
            return "{" + string.Join(",", fields.Select(field => StoredValue[(uint)field])) + "}";
        }
    }
}
