using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A group of settings that the user may choose to save.
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        private readonly List<ParameterName> _parameterNames;

        public GroupDescriptor(params ParameterName[] parameterNames)
        {
            _parameterNames = parameterNames.ToList();
        }

        public IEnumerable<ParameterName> ParameterNames { get { return _parameterNames; } }

        public bool IncludesParameter(ParameterName name)
        {
            return _parameterNames.Contains(name);
        }
    }
}
