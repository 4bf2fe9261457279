using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DeviceStub
{
    /// <summary>
    /// A stand-in for a device: an in-memory device holding a SID's parameters, built with the
    /// project's own parameter classes over device caches of its own. Like a device it answers
    /// reads and writes later, not inside the call: they queue until Answer is called. It can be
    /// told to refuse the reads or the writes of a named parameter.
    /// </summary>
    public class DeviceStandIn : IParameterDocument, ISession, IApplicationProtocolFactory
    {
        private readonly ISidDocument _sidDocument;
        private readonly OrderedDictionary _parameters = new OrderedDictionary();
        private readonly OrderedDictionary _arrayParameters = new OrderedDictionary();
        private readonly OrderedDictionary _lookupTableParameters = new OrderedDictionary();
        private readonly OrderedDictionary _logicManagerParameters = new OrderedDictionary();
        private readonly OrderedDictionary _structureParameters = new OrderedDictionary();
        private readonly Dictionary<ParameterName, IParameterValueCache> _caches = new Dictionary<ParameterName, IParameterValueCache>();
        private readonly List<PendingAction> _pending = new List<PendingAction>();
        private readonly HashSet<ParameterName> _refusedReads = new HashSet<ParameterName>();
        private readonly HashSet<ParameterName> _refusedWrites = new HashSet<ParameterName>();

        /// <summary>
        /// A device holding every setting of the SID document, with its initial values.
        /// </summary>
        public DeviceStandIn(ISidDocument sidDocument)
        {
            _sidDocument = sidDocument;
            IsConnected = true;
            foreach (StructureParameterDescriptor descriptor in sidDocument.StructureParameterDescriptors.Values)
            {
                _structureParameters[descriptor.Name] = new StructureParameter(Cache(descriptor.Name, new StructureDeviceCache(this, descriptor)), descriptor);
            }
            // Derived settings (bit fields, computed settings, structure fields) are built over
            // their base, which comes before them.
            foreach (ParameterDescriptor descriptor in sidDocument.ParameterDescriptors.Values)
            {
                _parameters[descriptor.Name] = descriptor.IsDerived || descriptor is StructureFieldParameterDescriptor
                    ? ParameterBuilder.CreateSettingParameter(descriptor, this, null)
                    : new BasicParameter(Cache(descriptor.Name, new BasicDeviceCache(this, descriptor)), descriptor, this);
            }
            foreach (LookupTableDescriptor descriptor in sidDocument.LookupTableDescriptors.Values)
            {
                _lookupTableParameters[descriptor.Name] = new LookupTableParameter(descriptor, NewArray(descriptor.OutputArrayDescriptor),
                    descriptor.IndexArrayDescriptors.Select(NewArray).ToArray());
            }
            foreach (ParameterDescriptor descriptor in sidDocument.ArrayDescriptors.Values)
            {
                if (GetArrayParameter(descriptor.Name) == null)
                {
                    _arrayParameters[descriptor.Name] = NewArray(descriptor);
                }
            }
            foreach (LogicManagerDescriptor descriptor in sidDocument.LogicManagerDescriptors.Values)
            {
                _logicManagerParameters[descriptor.Name] = new LogicManagerParameter(Cache(descriptor.Name, new LogicManagerDeviceCache(this, descriptor)), descriptor);
            }
        }

        private T Cache<T>(ParameterName name, T cache) where T : IParameterValueCache
        {
            _caches[name] = cache;
            return cache;
        }

        private IArrayParameter NewArray(ParameterDescriptor descriptor)
        {
            return new ArrayParameter(Cache(descriptor.Name, new ArrayDeviceCache(this, descriptor)), descriptor, this);
        }

        #region Answers

        private class PendingAction
        {
            public object Cache;
            public bool IsWrite;
            public Action Answer;
        }

        internal void Enqueue(object cache, bool isWrite, Action answer)
        {
            _pending.Add(new PendingAction { Cache = cache, IsWrite = isWrite, Answer = answer });
        }

        internal void DropWrites(object cache)
        {
            _pending.RemoveAll(action => action.Cache == cache && action.IsWrite);
        }

        internal bool Refuses(bool write, ParameterName name)
        {
            return (write ? _refusedWrites : _refusedReads).Contains(name);
        }

        /// <summary>
        /// Answers every read and write queued, in order, including those queued while answering;
        /// returns how many it answered.
        /// </summary>
        public int Answer()
        {
            int answered = 0;
            while (_pending.Count > 0)
            {
                PendingAction next = _pending[0];
                _pending.RemoveAt(0);
                next.Answer();
                answered++;
            }
            return answered;
        }

        /// <summary>
        /// From now on, reads of the named parameter fail.
        /// </summary>
        public void RefuseReads(string name)
        {
            _refusedReads.Add(new ParameterName(name));
        }

        /// <summary>
        /// From now on, writes of the named parameter fail.
        /// </summary>
        public void RefuseWrites(string name)
        {
            _refusedWrites.Add(new ParameterName(name));
        }

        /// <summary>
        /// The value the device stores for the named parameter, as text.
        /// </summary>
        public string Stored(string name)
        {
            return _caches[new ParameterName(name)].ToString();
        }

        #endregion

        #region Session and update groups

        public bool IsConnected { get; set; }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority)
        {
            return new UpdateGroup(this, priority);
        }

        /// <summary>
        /// Reads its basic parameters from the device together.
        /// </summary>
        private class UpdateGroup : IUpdateGroup
        {
            private readonly DeviceStandIn _device;
            private readonly int _priority;
            private readonly List<ParameterName> _names = new List<ParameterName>();

            public UpdateGroup(DeviceStandIn device, int priority)
            {
                _device = device;
                _priority = priority;
            }

            public void Clear()
            {
                _names.Clear();
            }

            public void Add(IBasicParameter parameter, object requester)
            {
                _names.Add(parameter.Name);
            }

            public void UpdateValues()
            {
                foreach (ParameterName name in _names)
                {
                    _device._caches[name].UpdateValue(_priority);
                }
            }
        }

        #endregion

        #region Parameter document

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
        }

        public IBasicParameter Parameter(ParameterName name)
        {
            return _parameters[name] as IBasicParameter;
        }

        public IParameter Parameter(ParameterDescriptor descriptor)
        {
            return (IParameter)Parameter(descriptor.Name) ?? GetArrayParameter(descriptor.Name);
        }

        /// <summary>
        /// An array, or an output or index array of a lookup table.
        /// </summary>
        public IArrayParameter GetArrayParameter(ParameterName name)
        {
            return (IArrayParameter)_arrayParameters[name] ?? LookupTableParameter.FindArray(_lookupTableParameters.Values, name);
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            return (StructureParameter)_structureParameters[name];
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            return (ILogicManagerParameter)_logicManagerParameters[name];
        }

        /// <summary>
        /// The device's settings, read through this device's session and update groups.
        /// </summary>
        public IDeviceSettings GetSettingsForRead()
        {
            var saver = new SettingsSaver(_parameters.Values, _arrayParameters.Values, _lookupTableParameters.Values,
                _logicManagerParameters.Values, _structureParameters.Values, this, this);
            return new DeviceSettings(this, _parameters, _arrayParameters, _lookupTableParameters, _logicManagerParameters,
                _structureParameters, _sidDocument, saver);
        }

        /// <summary>
        /// A device keeps its settings itself: it is not saved as a file.
        /// </summary>
        public void Save(SaveFinishedDelegate saveFinished, SaveFailedDelegate saveFailed, ISynchronizeInvoke synchronizeObject)
        {
            throw new InvalidOperationException("A device is not saved as a file.");
        }

        #endregion
    }
}
