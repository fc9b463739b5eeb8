/// <summary>
/// Static shortcuts that return the SystemMain and SystemAudio singletons.
/// </summary>
public static class Systems
{
	public static SystemMain Main
	{
		get
		{
			return Singleton<SystemMain>.Get;
		}
	}

	public static SystemAudio Audio
	{
		get
		{
			return SingletonAuto<SystemAudio>.Get;
		}
	}
}
