/// <summary>
/// A cover on the enemies' side.
/// </summary>
public class EnemyCover : Cover
{
}
