using System;

/// <summary>
/// A version of the game ("1.2.0"), as a save records the one that wrote it; text that is no
/// version is 0.0.
/// </summary>
public class GameVersion
{
	private readonly Version version;

	public GameVersion(string _version)
	{
		if (!Version.TryParse(_version, out version))
			version = new Version(0, 0);
	}

	public override string ToString()
	{
		return version.ToString();
	}
}
