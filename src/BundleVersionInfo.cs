/// <summary>
/// The build's identity: the store package id, the version shown to players and the version code.
/// </summary>
public static class BundleVersionInfo
{
	public const string BundleId = "com.example.runner";
	public const string BundleVersion = "1.0";
	public const int BundleVersionCode = 1;

	/// <summary>
	/// Compares a dotted version such as "1.2.10" with this build's, part by part as numbers (a
	/// missing part counts as 0): 1 when the given version is newer than the build, -1 when it is
	/// older, 0 when equal. A part that is not a number throws FormatException.
	/// </summary>
	public static int CompareTo(string version)
	{
		string[] build = BundleVersion.Split('.');
		string[] other = version.Trim().Split('.');
		int parts = System.Math.Max(build.Length, other.Length);

		for (int i = 0; i < parts; i++)
		{
			int b = i < build.Length ? int.Parse(build[i].Trim()) : 0;
			int o = i < other.Length ? int.Parse(other[i].Trim()) : 0;

			if (o > b)
			{
				return 1;
			}

			if (o < b)
			{
				return -1;
			}
		}

		return 0;
	}
}
