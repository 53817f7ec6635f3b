/// <summary>
/// Scene backgrounds; Scene.bgType stores one of these as an int.
/// </summary>
public class MenuSceneController
{
    public enum EnvironmentType
    {
        bgcolor,
        brightSkybox,
        darkSkybox
    }
}
