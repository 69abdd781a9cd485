using System;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The counters and times of one run, held in obscured values. The field names are the stat
/// names the rest of the game uses: the CompareFactor of LevelObjectiveConditions, the stat of a
/// PlayStatDisplay or an objective meter, the creditField of a surprise. PlayStats is the plain
/// twin saved in prefs; DataUtils.Convert copies between the two by field name.
/// </summary>
[Serializable]
public class PlayStatsSecure
{
	public ObscuredInt levelID = 0;

	public ObscuredFloat
		startTime = 0,
		endTime = 0,
		elapsedTime = 0,
		levelDuration = 0,
		distance = 0,
		maxSpeed = 0,
		portalTime = 0;

	public ObscuredInt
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

	public ObscuredUShort surprises = 0;

	public ObscuredInt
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

	public ObscuredUShort highestStreak = 0;

	public ObscuredInt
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

	public ObscuredUShort replays = 0;

	/// <summary>
	/// The stat of that name (a field, or else a property) as T; T object gives the stored value
	/// itself, and a numeric T is converted from the obscured value.
	/// </summary>
	public T GetStat<T>(string statName)
	{
		FieldInfo field = GetType().GetField(statName);

		if (field != null)
		{
			return GetStat<T>(field);
		}

		return GetStat<T>(GetType().GetProperty(statName));
	}

	public T GetStat<T>(FieldInfo field)
	{
		return (T)DataUtils.ConvertValue(field.GetValue(this), typeof(T));
	}

	public T GetStat<T>(PropertyInfo property)
	{
		return (T)DataUtils.ConvertValue(property.GetValue(this, null), typeof(T));
	}

	/// <summary>
	/// The declared type of the stat of that name, such as typeof(ObscuredInt); null when there is
	/// no such stat.
	/// </summary>
	public Type GetStatType(string statName)
	{
		FieldInfo field = GetType().GetField(statName);

		if (field != null)
		{
			return field.FieldType;
		}

		PropertyInfo property = GetType().GetProperty(statName);

		return property != null ? property.PropertyType : null;
	}

	/// <summary>
	/// Adds amount to the numeric stat field of that name. An unknown name is reported and
	/// ignored.
	/// </summary>
	public void CreditStat(string statName, uint amount)
	{
		FieldInfo field = string.IsNullOrEmpty(statName) ? null : GetType().GetField(statName);

		if (field == null)
		{
			Debug.LogWarning("PlayStats field " + statName + " was not found. Nothing credited.");
			return;
		}

		double current = (double)DataUtils.ConvertValue(field.GetValue(this), typeof(double));
		field.SetValue(this, DataUtils.ConvertValue(current + amount, field.FieldType));
	}
}
