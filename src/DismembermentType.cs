/// <summary>
/// An enum holding only None, the sole dismemberment kind available.
/// </summary>
public enum DismembermentType { None }
