using UnityEngine;
using System;

/// <summary>
/// Holds the player's stamina, up to maxStamina. Starting a level uses one point; a missing point
/// comes back every GameParameters.staminaRechargeTime seconds of wall-clock time, counted from the
/// moment stamina dropped below full. Stamina and the time of the last refill are kept in prefs,
/// so the refill goes on while the game is closed. Times are returned in ticks.
/// </summary>
public class StaminaManager : Singlet<StaminaManager>
{
	public int maxStamina = 5;

	private int stamina;
	// UTC ticks of the last refill, or of the moment stamina dropped below full.
	private long lastRechargeTicks;

	public int playerStamina { get { return stamina; } }

	public bool hasStamina { get { return stamina > 0; } }

	public bool isStaminaFull { get { return stamina >= maxStamina; } }

	private long rechargeTicks
	{
		get { return TimeSpan.FromSeconds(GameParameters.Instance.staminaRechargeTime).Ticks; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		// A new player starts full.
		stamina = Mathf.Clamp(PreviewLabs.PlayerPrefs.GetInt("playerStamina", maxStamina), 0, maxStamina);
		lastRechargeTicks = PreviewLabs.PlayerPrefs.GetLong("lastStaminaRechargeTime", DateTime.UtcNow.Ticks);

		Recharge();
	}

	void Update()
	{
		Recharge();
	}

	/// <summary>
	/// Adds the points earned since the last refill; "StaminaCharged" tells the meter and the
	/// start button.
	/// </summary>
	void Recharge()
	{
		if (isStaminaFull)
			return;

		long interval = rechargeTicks;
		long elapsed = DateTime.UtcNow.Ticks - lastRechargeTicks;
		// A clock set back gives a negative elapsed time: nothing is added until it catches up.
		if (interval <= 0 || elapsed < interval)
			return;

		int points = (int)Math.Min(elapsed / interval, maxStamina - stamina);
		stamina += points;
		lastRechargeTicks += points * interval;
		Save();

		NotificationCenter.DefaultCenter.PostNotification(this, "StaminaCharged");
	}

	public void UseStamina()
	{
		Recharge();

		if (stamina <= 0)
			return;

		// The refill clock starts when stamina drops below full.
		if (isStaminaFull)
			lastRechargeTicks = DateTime.UtcNow.Ticks;

		stamina--;
		Save();

		NotificationCenter.DefaultCenter.PostNotification(this, "StaminaUsed");
	}

	/// <summary>
	/// Sets the stamina, e.g. to maxStamina after a stamina purchase.
	/// </summary>
	public void SetPlayerStamina(int value)
	{
		Recharge();

		int old = stamina;
		value = Mathf.Clamp(value, 0, maxStamina);

		if (old >= maxStamina && value < maxStamina)
			lastRechargeTicks = DateTime.UtcNow.Ticks;

		stamina = value;
		Save();

		if (value > old)
			NotificationCenter.DefaultCenter.PostNotification(this, "StaminaCharged");
	}

	/// <summary>
	/// Ticks until the next point comes back; zero when full.
	/// </summary>
	public long GetRemainingTime()
	{
		long interval = rechargeTicks;
		if (isStaminaFull || interval <= 0)
			return 0;

		long elapsed = Math.Max(0, DateTime.UtcNow.Ticks - lastRechargeTicks);
		long due = elapsed / interval;

		// Points already due but not yet added by Update.
		if (stamina + due >= maxStamina)
			return 0;

		return interval - elapsed % interval;
	}

	/// <summary>
	/// Ticks until stamina is full again; zero when full.
	/// </summary>
	public long GetRemainingTimeToFull()
	{
		if (isStaminaFull)
			return 0;

		long elapsed = Math.Max(0, DateTime.UtcNow.Ticks - lastRechargeTicks);

		return Math.Max(0, (maxStamina - stamina) * rechargeTicks - elapsed);
	}

	void Save()
	{
		PreviewLabs.PlayerPrefs.SetInt("playerStamina", stamina);
		PreviewLabs.PlayerPrefs.SetLong("lastStaminaRechargeTime", lastRechargeTicks);
		PreviewLabs.PlayerPrefs.Flush();
	}
}
