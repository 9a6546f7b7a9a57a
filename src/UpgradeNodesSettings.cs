/*
 * Holds colors for the upgrade-node display and per-upgrade-type visual settings, and looks up a
 * type's setting through a dictionary built on first lookup.
 */
using System.Linq;
using UnityEngine;

public class UpgradeNodesSettings : MonoBehaviour
{
	public UpgradeTypeSetting[] settings;
	public Color btLockedOutlineColor = Color.gray;
	public Color btUpgradedOutlineColor = Color.white;
	public Color btAvailableOutlineColor = Color.white;
	public Color btLockedColor = Color.gray;
	public Color btUpgradedColor = Color.blue;
	public Color btFailedColor = Color.red;
	public Color connectionActive = Color.cyan;
	public Color connectionLocked = Color.gray;
	public Color upgradeLockedBackColor = Color.gray;
	public Color iconTap2FireColor = Color.blue;
	public Color iconHealthColor = Color.red;

	private System.Collections.Generic.Dictionary<UpgradeTreeData.UpgradeType, UpgradeTypeSetting> _map;

	public UpgradeTypeSetting GetSetting(UpgradeTreeData.UpgradeType type)
	{
		if (this._map == null)
		{
			// Built once from settings on the first call; duplicate types make ToDictionary throw
			// ArgumentException, and later changes to settings are not picked up.
			this._map = this.settings.ToDictionary(s => s.type);
		}

		// Throws KeyNotFoundException when settings has no entry for type.
		return this._map[type];
	}

	[System.Serializable]
	public class UpgradeTypeSetting
	{
		public UpgradeTreeData.UpgradeType type;
		public string iconName = "HUDIconScan";
		public Color backColor = Color.red;
		public float scale = 1f;
		public float iconScale = 1f;
	}
}
