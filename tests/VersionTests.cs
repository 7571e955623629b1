/*
 * Checks both extended version types, the library's BoExtendedAppVersion and the updater's
 * ExtendedAppVersion: five-part parsing, part-by-part comparison, formatting, and the inputs each
 * one refuses.
 */
using System;
using SoftwareUpgrade.BusinessObject.Versionning;
using SoftwareUpdater;
using Xunit;

namespace Tests
{
    public class VersionTests
    {
        [Fact]
        public void Extended_versions_compare_part_by_part()
        {
            var v = BoExtendedAppVersion.Parse("1.2.0.0.9");
            Assert.True(v < BoExtendedAppVersion.Parse("1.3.0.0.0"));
            Assert.True(BoExtendedAppVersion.Parse("1.2.0.1.0") > v);
            // Parts compare as numbers, not text, so 10 ranks above 9 even though "10" sorts
            // before "9".
            Assert.True(BoExtendedAppVersion.Parse("1.2.0.0.10") > v);
            Assert.False(v > BoExtendedAppVersion.Parse("1.2.0.0.9") || v < BoExtendedAppVersion.Parse("1.2.0.0.9"));
            Assert.Equal("1.2.0.0.9", v.GetExtendedVersion());
            Assert.Equal("1.2.0.0", v.GetVersionOnFourDigits());
            // Built from a four-part Version, the fifth part becomes 0.
            Assert.Equal("3.4.5.6.0", new BoExtendedAppVersion(new Version(3, 4, 5, 6)).GetExtendedVersion());
            BoExtendedAppVersion parsed;
            // This type refuses four parts and null, whereas the updater's type accepts four parts
            // and adds a 0.
            Assert.False(BoExtendedAppVersion.TryParse("1.2.0.0", out parsed));
            Assert.False(BoExtendedAppVersion.TryParse(null, out parsed));
            Assert.Throws<ArgumentException>(() => new BoExtendedAppVersion("1.2.3"));
        }

        [Fact]
        public void The_updater_accepts_four_or_five_parts()
        {
            Assert.Equal("1.2.3.4.0", new ExtendedAppVersion("1.2.3.4").ToString());
            Assert.True(new ExtendedAppVersion("1.2.3.4.1") > new ExtendedAppVersion("1.2.3.4"));
            // The second part decides here: 2 is below 10, whatever the later parts hold.
            Assert.True(new ExtendedAppVersion("1.2.3.4.7") < new ExtendedAppVersion("1.10.0.0.0"));
            Assert.False(new ExtendedAppVersion("2.0.0.0.1") < new ExtendedAppVersion("2.0.0.0.1"));
            ExtendedAppVersion parsed;
            Assert.False(ExtendedAppVersion.TryParse("1.2.3", out parsed));
            // Six parts throw ArgumentException, while three parts only make TryParse return
            // false.
            Assert.Throws<ArgumentException>(() => new ExtendedAppVersion("1.2.3.4.5.6"));
        }
    }
}
