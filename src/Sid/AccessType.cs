using System;

namespace Obtanix.Sid
{
    /// <summary>
    /// How a parameter may be reached: read, written, and whether it is shown to the user.
    /// </summary>
    [Flags]
    [Serializable]
    public enum AccessType
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
        Invisible = 4
    }
}
