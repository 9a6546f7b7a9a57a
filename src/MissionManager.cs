/// <summary>
/// Knows the mission scene that runs now and its Mission.
/// </summary>
public class MissionManager : Singleton<MissionManager>
{
    public Scene CurrentSceneInfo;
    public Mission CurrentMission;
}
