/// <summary>
/// The scene's main system object, which Systems.Main returns.
/// </summary>
public class SystemMain : Singleton<SystemMain>
{
	void Awake()
	{
		SetSingleton(this);
	}
}
