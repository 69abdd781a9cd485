/*
 * Activates a pull-in power-up unless star speed is running, counts it in play stats and announces
 * it; Deactivate ignores calls while inactive.
 */
using UnityEngine;

public class PowerUpMagnet : PowerUp
{    
    public override void Activate(float duration = 0f, bool fromInventory = false)
    {
        if (powerUpper.IsSpeedActive()) return;

		base.Activate(duration, fromInventory);

        Singlet<GameState>.Instance.playStats.magnets++;

		NotificationCenter.DefaultCenter.PostNotification(this, "MagnetActive");
    }

	public override void Deactivate(float delay = 0f)
    {
        if (!isActive) return;

		base.Deactivate(delay);
    }
}
