using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The expression of a computed parameter: here, the parameter whose value it takes.
    /// </summary>
    [Serializable]
    public class ExpressionDescriptor
    {
        private readonly ParameterName _parameterName;

        public ExpressionDescriptor(ParameterName parameterName)
        {
            _parameterName = parameterName;
        }

        public ParameterName ParameterName { get { return _parameterName; } }
    }
}
