namespace Obtanix.Sid
{
    public static class AccessTypeExtensions
    {
        /// <summary>
        /// The same access, not shown to the user.
        /// </summary>
        public static AccessType Hidden(this AccessType access)
        {
            return access | AccessType.Invisible;
        }

        public static bool IsHidden(this AccessType access)
        {
            return (access & AccessType.Invisible) != 0;
        }
    }
}
