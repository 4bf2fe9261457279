using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A device application's specification: its descriptors, keyed by ParameterName, and its rules
    /// for settings files.
    /// </summary>
    public interface ISidDocument
    {
        string Specification { get; }
        ApplicationIdentifier Identifier { get; }
        string ApplicationDescription { get; }
        bool AllowPartialSettingsCreation { get; }
        bool EnforceStrictSettingsConversion { get; }
        bool SupportsGroups { get; }
        IDictionary ParameterDescriptors { get; }
        IDictionary LookupTableDescriptors { get; }
        IDictionary ArrayDescriptors { get; }
        IDictionary LogicManagerDescriptors { get; }
        IDictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; }
    }
}
