using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A descriptor of one setting of any kind.
    /// </summary>
    public interface IParameterDescriptor
    {
        ParameterName Name { get; }
    }
}
