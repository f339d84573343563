/*
 * Tests in the 'settings' collection run one at a time rather than in parallel.
 */
using Xunit;

namespace soldavik.Tests
{
    [CollectionDefinition("settings", DisableParallelization = true)]
    public class SettingsCollection
    {
    }
}
