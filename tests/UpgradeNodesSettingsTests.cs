/*
 * Checks that UpgradeNodesSettings.GetSetting returns the very entry listed for each upgrade type,
 * and throws KeyNotFoundException for a type with no entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UpgradeNodesSettingsTests
{
    [Fact]
    public void EachTypeAnswersItsOwnSettingAndAMissingTypeThrows()
    {
        var settings = new GameObject("Upgrades").AddComponent<UpgradeNodesSettings>();
        var scan = new UpgradeNodesSettings.UpgradeTypeSetting { type = UpgradeTreeData.UpgradeType.Scan };
        var health = new UpgradeNodesSettings.UpgradeTypeSetting { type = UpgradeTreeData.UpgradeType.Health, iconName = "HUDIconHealth" };
        // The Scan entry has no icon name, so the lookup is shown to depend on type alone.
        settings.settings = new[] { scan, health };

        Assert.Same(scan, settings.GetSetting(UpgradeTreeData.UpgradeType.Scan));
        Assert.Same(health, settings.GetSetting(UpgradeTreeData.UpgradeType.Health));
        Assert.Throws<KeyNotFoundException>(() => settings.GetSetting(UpgradeTreeData.UpgradeType.TapToFire));
    }
}
