/*
 * Looks up parameters by name or descriptor, with separate getters for array, structure and logic
 * manager kinds. It also gives the settings reader and saves with completion and failure
 * callbacks, optionally marshalled through a synchronizing object.
 */
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A set of parameters: a device's, or a settings file's.
    /// </summary>
    public interface IParameterDocument
    {
        ISidDocument SidDocument { get; }
        IBasicParameter Parameter(ParameterName name);
        IParameter Parameter(ParameterDescriptor descriptor);
        IArrayParameter GetArrayParameter(ParameterName name);
        StructureParameter GetStructureParameter(ParameterName name);
        ILogicManagerParameter GetLogicManagerParameter(ParameterName name);
        IDeviceSettings GetSettingsForRead();
        void Save(SaveFinishedDelegate saveFinished, SaveFailedDelegate saveFailed, ISynchronizeInvoke synchronizeObject);
    }
}
