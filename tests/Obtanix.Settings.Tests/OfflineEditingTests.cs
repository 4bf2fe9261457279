using Obtanix.Settings;
using Xunit;

public class OfflineEditingTests
{
    [Fact]
    public void Smoke()
    {
        Assert.NotNull(new SettingsFile(null, "x"));
    }
}
