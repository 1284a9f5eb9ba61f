/// <summary>
/// Preference key names for the music, sound effect and language settings.
/// </summary>
public class PrefsKeys
{
	public const string musicOn = "outrun.music";
	public const string sfxOn = "outrun.sound";
	public const string Lang = "outrun.lang";
}
