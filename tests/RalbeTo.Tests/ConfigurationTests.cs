/*
 * Tests the settings classes against the Windows registry. Each test instance uses its own
 * GUID-based value name, and Dispose deletes that name from the four roots ConfigValue exposes.
 * The tests cover a write through the Value setter, the order in which the roots override one
 * another, refusal of bad license keys, and an update-check switch that has no effect without a
 * license.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace RalbeTo.Tests
{
    /// <summary>
    /// Settings as the program reads them: each test writes its own values and removes them.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        private readonly ConfigValue objRoots = new ConfigValue();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so parallel tests never touch each
        /// other's value.
        /// </summary>
        private readonly string strName = "Test" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            foreach (string strKey in new[] { objRoots.RegistryBaseGPO, objRoots.RegistryBaseHKCU, objRoots.RegistryBaseHKCUlegacy, objRoots.RegistryBaseHKLM })
            {
                // Any root not under HKEY_CURRENT_USER is opened under HKEY_LOCAL_MACHINE.
                RegistryKey objRoot = strKey.StartsWith("HKEY_CURRENT_USER") ? Registry.CurrentUser : Registry.LocalMachine;
                // Cutting at the first backslash drops the hive name. OpenSubKey gives null when
                // the key is absent, and DeleteValue with false does not throw for a missing
                // value.
                using (RegistryKey objKey = objRoot.OpenSubKey(strKey.Substring(strKey.IndexOf('\\') + 1), true))
                {
                    if (objKey != null) objKey.DeleteValue(strName, false);
                }
            }
        }

        [Fact]
        public void ValueSetterWritesTheUserKeyAndIsReadBack()
        {
            ConfigStringArray objWritten = new ConfigStringArray(strName, new string[] { });
            objWritten.Value = new[] { "1:^0", "2:^\\+41" };

            // A second instance with the same name reads the value back, so the setter must have
            // reached the registry and not just the first object. Source HKCU shows the setter
            // writes to the user key.
            ConfigStringArray objRead = new ConfigStringArray(strName, new string[] { });
            Assert.Equal(new[] { "1:^0", "2:^\\+41" }, objRead.Value);
            Assert.Equal(ConfigSource.HKCU, objRead.Source);
        }

        [Fact]
        public void LookupOrderIsGpoThenUserThenLegacyUserThenMachine()
        {
            // The same object is read after each SetValue, so Value is looked up again on every
            // get. Each root written outranks the ones before it: default 7, HKLM 4, legacy user
            // 3, user 2, GPO 1.
            ConfigInt objValue = new ConfigInt(strName, 7);
            Assert.Equal(7, objValue.Value);
            Assert.Equal(ConfigSource.Default, objValue.Source);

            Registry.SetValue(objRoots.RegistryBaseHKLM, strName, 4, RegistryValueKind.DWord);
            Assert.Equal(4, objValue.Value);
            Assert.Equal(ConfigSource.HKLM, objValue.Source);

            Registry.SetValue(objRoots.RegistryBaseHKCUlegacy, strName, 3, RegistryValueKind.DWord);
            Assert.Equal(3, objValue.Value);
            // The legacy user key reports its source as HKCU; there is no separate source for it.
            Assert.Equal(ConfigSource.HKCU, objValue.Source);

            Registry.SetValue(objRoots.RegistryBaseHKCU, strName, 2, RegistryValueKind.DWord);
            Assert.Equal(2, objValue.Value);
            Assert.Equal(ConfigSource.HKCU, objValue.Source);

            Registry.SetValue(objRoots.RegistryBaseGPO, strName, 1, RegistryValueKind.DWord);
            Assert.Equal(1, objValue.Value);
            Assert.Equal(ConfigSource.GPO, objValue.Source);
        }

        [Fact]
        public void WrongOrEmptyLicenseKeyIsRefused()
        {
            Configuration objConfig = new Configuration();
            string[] strDomains = { "example.com", "example.org" };

            // A key in the usual five-group form is refused for these domains, and an empty key is
            // refused too.
            Assert.False(objConfig.IsLicensed(strDomains, "ABCDE-FGHJK-LMPQR-STUVW-XYZ01"));
            Assert.False(objConfig.IsLicensed(strDomains, string.Empty));
        }

        [Fact]
        public void UpdateCheckCannotBeDisabledWhileUnlicensed()
        {
            Configuration objConfig = new Configuration();
            // The user key asks for the update check to be disabled, yet Value stays false while
            // unlicensed. The finally block removes the value itself, because Dispose only cleans
            // strName.
            Registry.SetValue(objRoots.RegistryBaseHKCU, "DisableUpdateCheck", 1, RegistryValueKind.DWord);
            try
            {
                Assert.False(objConfig.IsLicensed());
                Assert.False(objConfig.CheckUpdateDisabled.Value);
            }
            finally
            {
                using (RegistryKey objKey = Registry.CurrentUser.OpenSubKey(objRoots.RegistryBaseHKCU.Substring("HKEY_CURRENT_USER\\".Length), true))
                {
                    objKey.DeleteValue("DisableUpdateCheck", false);
                }
            }
        }
    }
}
