/*
 * Bundles a named lookup table with one output array parameter and any number of index array
 * parameters. The name string is split into parts by ParameterName. SidDocument.Add files the
 * table and also files each of these arrays under its own name among the array descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A lookup table: an output array and the index arrays that select its elements.
    /// </summary>
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _outputArrayDescriptor;
        private readonly List<ParameterDescriptor> _indexArrayDescriptors;

        public LookupTableDescriptor(string name, ParameterDescriptor outputArrayDescriptor, params ParameterDescriptor[] indexArrayDescriptors)
        {
            _name = new ParameterName(name);
            _outputArrayDescriptor = outputArrayDescriptor;
            _indexArrayDescriptors = indexArrayDescriptors.ToList();
        }

        public ParameterName Name { get { return _name; } }
        public ParameterDescriptor OutputArrayDescriptor { get { return _outputArrayDescriptor; } }
        public IList<ParameterDescriptor> IndexArrayDescriptors { get { return _indexArrayDescriptors; } }
        /// <summary>
        /// Zero when the constructor got no index arrays.
        /// </summary>
        public int IndexCount { get { return _indexArrayDescriptors.Count; } }
    }
}
