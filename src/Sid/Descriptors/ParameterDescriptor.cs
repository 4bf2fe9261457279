/*
 * Holds the fixed properties of one basic or array parameter and checks candidate values against
 * its data type and optional numeric limits. The public constructors chain down to a protected
 * core that sets name, communication properties, access, data type, initial value and expression;
 * the full public constructor then adds description, security levels, limits, units and group id.
 * Subclasses that call the core directly keep those extra fields null or zero.
 */
using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Describes a basic or array parameter.
    /// </summary>
    [Serializable]
    public class ParameterDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly string _communicationProperties;
        private readonly string _description;
        private readonly AccessType _access;
        private readonly IDataTypeDescriptor _dataType;
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        private readonly TextValue _initialValue;
        private readonly RangeLimitDescriptor _minimum;
        private readonly RangeLimitDescriptor _maximum;
        private readonly ExpressionDescriptor _expressionDescriptor;
        private readonly string _units;
        private readonly int _nonVolatileGroupId;

        /// <summary>
        /// Fills defaults: read-write access, security levels and group id zero, and no
        /// description, limits, expression or units.
        /// </summary>
        public ParameterDescriptor(string name, string communicationProperties, IDataTypeDescriptor dataType, TextValue initialValue)
            : this(name, communicationProperties, null, AccessType.ReadWrite, dataType, 0, 0, initialValue, null, null, null, null, 0)
        {
        }

        public ParameterDescriptor(string name, string communicationProperties, string description, AccessType access,
            IDataTypeDescriptor dataType, int readSecurityLevel, int writeSecurityLevel, TextValue initialValue,
            RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, ExpressionDescriptor expressionDescriptor,
            string units, int nonVolatileGroupId)
            : this(new ParameterName(name), communicationProperties, access, dataType, initialValue, expressionDescriptor)
        {
            _description = description;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _minimum = minimum;
            _maximum = maximum;
            _units = units;
            _nonVolatileGroupId = nonVolatileGroupId;
        }

        /// <summary>
        /// Sets only the six core fields; every readonly field it leaves out stays null or zero for
        /// the derived instance.
        /// </summary>
        protected ParameterDescriptor(ParameterName name, string communicationProperties, AccessType access,
            IDataTypeDescriptor dataType, TextValue initialValue, ExpressionDescriptor expressionDescriptor)
        {
            _name = name;
            _communicationProperties = communicationProperties;
            _access = access;
            _dataType = dataType;
            _initialValue = initialValue;
            _expressionDescriptor = expressionDescriptor;
        }

        public ParameterName Name { get { return _name; } }
        public string CommunicationProperties { get { return _communicationProperties; } }
        public AccessType Access { get { return _access; } }
        public IDataTypeDescriptor DataTypeDescriptor { get { return _dataType; } }
        public int ReadSecurityLevel { get { return _readSecurityLevel; } }
        public int WriteSecurityLevel { get { return _writeSecurityLevel; } }
        public TextValue InitialValue { get { return _initialValue; } }
        public RangeLimitDescriptor Minimum { get { return _minimum; } }
        public RangeLimitDescriptor Maximum { get { return _maximum; } }
        public ExpressionDescriptor ExpressionDescriptor { get { return _expressionDescriptor; } }

        /// <summary>
        /// True exactly when Access shares no bit with AccessType.Write, whatever other flags it
        /// holds.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (_access & AccessType.Write) == 0; }
        }

        /// <summary>
        /// A derived value comes from another parameter: a bit of it, or its expression.
        /// </summary>
        public bool IsDerived
        {
            get { return _expressionDescriptor != null || _dataType is IBitFieldDataTypeDescriptor; }
        }

        /// <summary>
        /// True when the data type parses the value and a number lies within Minimum and Maximum
        /// where they are set; false for a number that cannot be compared with them.
        /// </summary>
        public bool CanParse(TextValue value)
        {
            if (!_dataType.CanParse(value))
            {
                return false;
            }
            // With no limits, the data type's verdict stands, so non-numeric types such as strings
            // pass here.
            if (_minimum == null && _maximum == null)
            {
                return true;
            }
            decimal number;
            // The whole text is parsed at once, so a string value, or an array value whose text is
            // "{...}", fails as soon as any limit is set.
            if (!decimal.TryParse(value.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            // Both bounds are inclusive: with Minimum 0 and Maximum 10, "0" and "10" pass, while
            // "-0.5" and "10.1" fail.
            return (_minimum == null || number >= _minimum.Value) && (_maximum == null || number <= _maximum.Value);
        }
    }
}
