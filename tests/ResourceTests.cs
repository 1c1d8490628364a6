/*
 * Pins generated Android resource ids, asserting that two xml ids and two styleable attribute
 * arrays keep their exact values.
 */
using WebScriptMacro.Droid;
using Xunit;

namespace Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ResourceTables_LoadWithTheirIdsUnchanged()
        {
            Assert.Equal(0x7f080000, Resource.Xml.file_paths);
            Assert.Equal(0x7f080001, Resource.Xml.xamarin_essentials_fileprovider_file_paths);
            Assert.Equal(new[] { 2130771974, 2130771975, 2130771976 }, Resource.Styleable.AdsAttrs);
            Assert.Equal(new[] { 16842960, 16842994, 16842995 }, Resource.Styleable.ViewStubCompat);
        }
    }
}
