/*
 * Checks Configuration against the values in tests/App.config. Default falls back to the
 * configured value when set to null, and it keeps a chosen value across instances. useRotatedImage
 * matches printer names against a configured list.
 */
using System;
using PrintServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PrintServer's Configuration, on the settings of tests/App.config.
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void DefaultKeepsAChoiceThatDiffersFromTheConfig()
        {
            var configuration = new Configuration { Default = null };
            Assert.Equal("WIFI", configuration.Default);

            configuration.Default = "USB";
            // A choice made on one instance is visible to a fresh instance, so the value is not
            // held per object.
            Assert.Equal("USB", new Configuration().Default);

            configuration.Default = null;
            Assert.Equal("WIFI", configuration.Default);
        }

        [Fact]
        public void RotatedImageGoesToThePrintersNamed()
        {
            var configuration = new Configuration();
            Assert.True(configuration.useRotatedImage("pdf"));
            Assert.True(configuration.useRotatedImage("Acme"));
            Assert.False(configuration.useRotatedImage("Photo"));
            Assert.False(configuration.useRotatedImage("PDF2"));
            // An empty name counts as a match, and a null name throws.
            Assert.True(configuration.useRotatedImage(""));
            Assert.Throws<NullReferenceException>(() => configuration.useRotatedImage(null));
        }
    }
}
