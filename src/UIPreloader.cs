/// <summary>
/// What the loading screen decided for the run: high quality makes the track longer and the
/// camera see further. Nothing sets it here, so the standard quality is used.
/// </summary>
public static class UIPreloader
{
	public static bool isHighQuality;
}
