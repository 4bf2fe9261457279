/*
 * Holds the settings of one element of a MultiParameterArrayDescriptor: its communication
 * properties, data type and non-volatile group id. All three are set once by the constructor and
 * then only read. Elements may differ in data type, and MultiParameterArrayDescriptor.CanParse
 * accepts a value that any one of them parses.
 */
using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One element of a multi-parameter array: its own communication properties and data type.
    /// </summary>
    [Serializable]
    public class MultiParamArrayElementDescriptor
    {
        private readonly string _communicationProperties;
        private readonly IDataTypeDescriptor _dataType;
        private readonly int _nonVolatileGroupId;

        public MultiParamArrayElementDescriptor(string communicationProperties, IDataTypeDescriptor dataType, int nonVolatileGroupId)
        {
            _communicationProperties = communicationProperties;
            _dataType = dataType;
            _nonVolatileGroupId = nonVolatileGroupId;
        }

        public string CommunicationProperties { get { return _communicationProperties; } }
        public IDataTypeDescriptor DataType { get { return _dataType; } }
        public int NonVolatileGroupId { get { return _nonVolatileGroupId; } }
    }
}
