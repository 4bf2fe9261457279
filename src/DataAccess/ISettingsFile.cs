/*
 * A parameter document kept in a file. It carries free-text notes and can be associated with a SID
 * document. Settings are added per descriptor kind with their starting values, and can be removed
 * by name or have their lookup table fetched by name.
 */
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface ISettingsFile : IParameterDocument
    {
        string Notes { get; set; }
        void AssociateWith(ISidDocument sidDocument);
        IParameter AddSetting(ParameterDescriptor descriptor, TextValue value);
        IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value);
        IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues);
        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor);
        void RemoveSetting(ParameterName name);
        LookupTableParameter GetTableParameter(ParameterName name);
    }
}
