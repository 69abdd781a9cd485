/*
 * Holds one run's counters and times as ordinary serializable numbers; DataUtils.Convert pairs
 * each field with the PlayStatsSecure field of the same name, so a field renamed on only one side
 * keeps its default without any error.
 */
using System;

/// <summary>
/// Plain twin of PlayStatsSecure, field for field, as the run stats are saved in prefs
/// ("lastPlayStats", "bestPlayStats") and in a PlayerData snapshot.
/// </summary>
[Serializable]
public class PlayStats
{
	public int levelID = 0;

	public float
		startTime = 0,
		endTime = 0,
		elapsedTime = 0,
		levelDuration = 0,
		distance = 0,
		maxSpeed = 0,
		portalTime = 0;

	public int
		score = 0,
		bonusScore = 0,
		stars = 0,
		giantStars = 0,
		crystals = 0,
		collectableItems = 0,
		starsGenerated = 0,
		obstacleGenerated = 0,
		powerupsGenerated = 0,
		modulesPlayed = 0;

	/// <summary>
	/// This field, highestStreak and replays are ushort, matching their ObscuredUShort twins, so
	/// they hold only 0 to 65535.
	/// </summary>
	public ushort surprises = 0;

	public int
		enemies = 0,
		collectors = 0,
		guards = 0,
		flyers = 0,
		stingers = 0,
		syncedTakeDowns = 0,
		goldenEnemies = 0,
		obstacles = 0,
		stomps = 0,
		pitStomps = 0,
		sinkHoles = 0,
		wallRuns = 0,
		flyerRides = 0,
		levelCompleteWithFlyer = 0,
		rocketBoosts = 0,
		starSpeed = 0,
		magnets = 0,
		multipliers = 0,
		shields = 0,
		portal = 0;

	public ushort highestStreak = 0;

	public int
		streakCount = 0,
		quickEvades = 0,
		inAirMoves = 0,
		swipeUp = 0,
		swipeDown = 0,
		swipeLeft = 0,
		swipeRight = 0,
		stung = 0,
		struggleFailed = 0,
		fails = 0,
		failByLaser = 0,
		revives = 0,
		objectivesCompleted = 0,
		paused = 0,
		musicMuted = 0,
		soundMuted = 0;

	public ushort replays = 0;
}
