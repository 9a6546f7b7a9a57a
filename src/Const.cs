/// <summary>
/// Layers and layer masks. Characters and the ground stay on the default layer 0; covers are
/// obstacles.
/// </summary>
public static class Const
{
    public const int LayerObstacles = 8;
    public const int LayerRagdoll = 10;
    public const int LayerDynamic = 11;
    public const int MaskObstacles = 1 << LayerObstacles;
    public const int MaskAllHitable = 1 | MaskObstacles | 1 << LayerDynamic;
}
