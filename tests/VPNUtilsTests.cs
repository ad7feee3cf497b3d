/*
 * Tests VPNUtils rules for profile validation status flags built from XML kept in the registry,
 * for path safety checks, and for relative-time resource keys. Each test deletes the whole parent
 * registry location before and after it runs, and Store writes XML the way profiles are kept, as a
 * multi-string value.
 */
using System;
using Microsoft.Win32;
using VPNCommon;
using VPNUtils;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// The rules under the service's configuration status, traffic rules, diagnostics paths and
    /// the UI's "last sync" text; registry values go to the run's own registry and are deleted.
    /// </summary>
    public class VPNUtilsTests : IDisposable
    {
        public VPNUtilsTests()
        {
            // Clearing before each test keeps keys from an aborted run out of the expected status
            // flags.
            Dispose();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Constants.PARENT_REGISTRY_LOCATION, false);
        }

        /// <summary>
        /// Splitting on '\n' stores one string per line; XML without newlines becomes a one-element
        /// array.
        /// </summary>
        private static void Store(string name, string xml)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Constants.REGISTRY_LOCATION))
            {
                key.SetValue(name, xml.Split('\n'), RegistryValueKind.MultiString);
            }
        }

        [Fact]
        public void ProfileFaultsSetTheirStatusBits()
        {
            const PROFILE_CONF_STATUS certificates = PROFILE_CONF_STATUS.SERVER_CERT_ABSENT | PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT;
            // With nothing stored, both profiles read as absent; certificates are never set up
            // here, so their bits stay set in every result.
            Assert.Equal(PROFILE_CONF_STATUS.DTR_ABSENT | PROFILE_CONF_STATUS.TC_ABSENT | certificates, ConfigurationValidator.ValidateDeviceConfigurationStatus(false));

            Store(Constants.REG_DEVICETRAFFICRULES, "<TrafficRules>\n<TunnelMode>PERAPP_TUNNEL</TunnelMode>\n</TrafficRules>");
            Store(Constants.REG_TUNNELCONGIFURATION, "<TunnelConfiguration><Server>gateway.corp.example</Server></TunnelConfiguration>");
            // Rules with a tunnel mode but no TrafficRule are expected to be empty, and a server
            // without a port to be invalid.
            Assert.Equal(PROFILE_CONF_STATUS.DTR_EMPTY | PROFILE_CONF_STATUS.TC_INVALID | certificates, ConfigurationValidator.ValidateDeviceConfigurationStatus(false));

            Store(Constants.REG_DEVICETRAFFICRULES, "<Rules/>");
            // A wrong root element gives DTR_INVALID and leaves the out rules null.
            Assert.Equal(PROFILE_CONF_STATUS.DTR_INVALID, ConfigurationValidator.ValidateDeviceTrafficRulesEx(out var rules, false));
            Assert.Null(rules);

            Store(Constants.REG_DEVICETRAFFICRULES, "<TrafficRules><TunnelMode>PERAPP_TUNNEL</TunnelMode><TrafficRule><Destination>corp.example</Destination><TrafficAction>TUNNEL</TrafficAction></TrafficRule></TrafficRules>");
            Store(Constants.REG_TUNNELCONGIFURATION, "<TunnelConfiguration><Server>gateway.corp.example:8443</Server></TunnelConfiguration>");
            // With a rule present and a port on the server, only the certificate bits remain.
            Assert.Equal(certificates, ConfigurationValidator.ValidateDeviceConfigurationStatus(false));
            Assert.Equal(PROFILE_CONF_STATUS.SUCCESS, ConfigurationValidator.ValidateDeviceTrafficRulesEx(out rules, false));
            Assert.Equal("corp.example", rules.TrafficRuleList[0].Destination);
            // Passing true is expected to report DTR_ABSENT even though rules are stored.
            Assert.Equal(PROFILE_CONF_STATUS.DTR_ABSENT, ConfigurationValidator.ValidateDeviceTrafficRulesEx(out rules, true));
        }

        [Fact]
        public void OnlyAbsolutePathsWithoutParentStepsAreSafe()
        {
            // A path is expected to pass only when rooted and free of "..": relative paths, parent
            // steps in either separator style and whitespace all fail.
            Assert.True(Utilities.IsSafePath("/var/tmp/diagnostics"));
            Assert.False(Utilities.IsSafePath("diagnostics"));
            Assert.False(Utilities.IsSafePath("/var/tmp/../../etc"));
            Assert.False(Utilities.IsSafePath("C:\\Temp\\..\\Windows"));
            Assert.False(Utilities.IsSafePath(" "));
        }

        [Fact]
        public void RelativeTimeNamesTheUnitsResourceKey()
        {
            // Results are resource keys with a count, and counts drop the fraction: 5.5 minutes
            // gives 5, 3.2 hours gives 3, 30 hours gives Yesterday, 65 days gives 2 months and
            // 1100 days gives 3 years.
            var now = DateTime.Now;
            Assert.Equal("ASecondAgo", now.ToRelativeDatetime());
            Assert.Equal("5 MinutesAgo", now.AddMinutes(-5.5).ToRelativeDatetime());
            Assert.Equal("3 HoursAgo", now.AddHours(-3.2).ToRelativeDatetime());
            Assert.Equal("Yesterday", now.AddHours(-30).ToRelativeDatetime());
            Assert.Equal("2 MonthsAgo", now.AddDays(-65).ToRelativeDatetime());
            Assert.Equal("3 YearsAgo", now.AddDays(-1100).ToRelativeDatetime());
        }
    }
}
