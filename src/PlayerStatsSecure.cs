/*
 * Holds the player's progression counters with no logic of its own; the Serializable attribute
 * lets BinaryFormatter, as used by PlayerPrefsSerializer, write and read the whole object, and
 * numbers use obscured types instead of plain int, float and ushort.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/**
	Oggetto salvato dentro PlayerPrefs contenente la progressione del giocatore
*/
[System.Serializable]
public class PlayerStatsSecure
{
	public DateTime firstPlayDate;
	public DateTime lastPlayDate;

	public ObscuredFloat 
		totalPlayTime = 0;

	public ObscuredInt 
		score = 0, 
		stars = 0, 
		giantStars = 0, 
		surprises = 0, 
		collectableItems = 0,
		collectors = 0,
		guards = 0, 
		flyers = 0, 
		enemies, 
		stomps = 0, 
		pitsStomps = 0, 
		wallRuns = 0, 
		obstacleBreaks = 0, 
		flyerRides = 0, 
		rocketBoosts = 0, 
		fails = 0, 
		failByLaser, 
		revives = 0, 
		replays = 0; 

	/// <summary>
	/// Being a ushort, the highest streak ranges only from 0 to 65535, unlike the int counters.
	/// </summary>
	public ObscuredUShort highestStreak = 0;

	public ObscuredInt streakCount = 0;

	public ObscuredFloat distance = 0;

	public ObscuredInt 
		modulesPlayed = 0, 
		lastLevelPlayed = 0, 
		inAirMoves = 0, 
		portals = 0, 
		stung = 0, 
		quickEvades = 0;

	public ObscuredFloat 
		portalTime = 0;
}
