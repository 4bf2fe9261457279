/*
 * Three outcomes of writing a setting: success, failure or skipped.
 */
namespace Obtanix.DataAccess
{
    public enum WriteSettingResult
    {
        Success,
        WriteFailed,
        Skipped
    }
}
