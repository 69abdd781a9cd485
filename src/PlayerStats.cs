/*
 * Holds a player's lifetime tallies as plain public fields, covering play time and first and last
 * play dates, score and pickups, enemy and stomp counts, movement tricks, failures and revives,
 * streaks, distance and portal use. It has no logic, and `[System.Serializable]` lets Unity
 * serialize its fields.
 */
using System;

[System.Serializable]
public class PlayerStats
{
	public float totalPlayTime;
	public DateTime firstPlayDate;
	public DateTime lastPlayDate;
	public int score;
	public int stars;
	public int giantStars;
	public int surprises;
	
	public int collectableItems;
	
	public int enemies;
	public int collectors;
	public int guards;
	public int flyers;
	public int stomps;
	public int pitsStomps;
	
	public int wallRuns;
	public int obstacleBreaks;
	public int flyerRides;
	public int rocketBoosts;
	public int fails;
	public int failByLaser;
	public int revives;
	public int replays;
	public int highestStreak;
	public int streakCount;
	public float distance;
	
	public int modulesPlayed;
	public int lastLevelPlayed;
	public int inAirMoves;
	public int portals;
	public float portalTime;
	public int stung;
	public int quickEvades;
}
