/// <summary>
/// Where a surprise or daily prize credits its amount: a play stat, a prefs key, the game stats or
/// the database.
/// </summary>
public enum DataStorageType
{
	PlayStat,
	PlayerPref,
	GameStat,
	Database
}
