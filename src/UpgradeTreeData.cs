/// <summary>
/// Holds only an enum naming three upgrade kinds: scan, health and tap to fire.
/// </summary>
public static class UpgradeTreeData
{
    public enum UpgradeType { Scan, Health, TapToFire }
}
