/*
 * Checks that SOLRITRASchedulingPlugin binds a plugin by the name it is given, and that an unknown
 * name makes initialize return false. It also checks that register writes the plugin's name,
 * display name, DLL file and Registered flag into the INI's plugin section. Each test runs inside
 * a Fixture, so the INI starts empty.
 */
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.plugin;
using Xunit;

namespace solritra.legacy.troller.tests
{
    public class PluginTests
    {
        [Fact]
        public void InitializeBindsThePluginByName()
        {
            using (new Fixture())
            {
                SOLRITRASchedulingPlugin plugin = new SOLRITRASchedulingPlugin();
                Assert.True(plugin.initialize("SOLRITRAStubPlugin"));
                Assert.Equal("SOLRITRAStubPlugin", plugin.Name);
                plugin.releasePlugin();

                Assert.False(new SOLRITRASchedulingPlugin().initialize("NoSuchPlugin"));
            }
        }

        [Fact]
        public void RegisterWritesThePluginDetails()
        {
            using (new Fixture())
            {
                SOLRITRASchedulingPlugin plugin = new SOLRITRASchedulingPlugin();
                Assert.True(plugin.initialize("SOLRITRAStubPlugin"));
                Assert.True(plugin.register());
                plugin.releasePlugin();

                // The values are read back through a new INIFile after the plugin is released.
                INIFile ini = new INIFile(INIFile.configFile);
                Assert.Equal("SOLRITRAStubPlugin", ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name"));
                Assert.Equal("SOLRITRA calendar file stand-in plugin", ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "DisplayName"));
                Assert.Equal("SOLRITRAStubPlugin.dll", ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "DLLName"));
                // Registered reads back as True, the boolean's string form.
                Assert.Equal("True", ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Registered"));
            }
        }
    }
}
