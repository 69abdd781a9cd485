/*
 * Owns one live instance of each power-up and routes activation, deactivation and queries to it by
 * ItemType. Awake clones each prefab in powerUps, overwrites the array slot with the clone's
 * component, optionally parents the clone and initializes it. Every lookup scans the array in
 * order and uses the first entry of a matching type. Colliders passed through by a power-up are
 * moved to layer 16 and kept in disabledObjects. The ReEnable methods move them back to layer 11
 * and empty the list. PlaceProgressBar divides the bar length among the power-ups whose bars are
 * showing.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class PowerUpper : MonoBehaviour
{
    public CharacterMotor character;
    public PowerUp[] powerUps;
    public Transform[] attachTo;
    public Vector2 progressBarOffset;
    public List<GameObject> disabledObjects = new List<GameObject>();

    public static int GetPowerUpLevel(ItemType powerUp)
    {
        // Returns a fixed number for each of four types: Shield 2, Magnet 3, Multiplier 4, Speed
        // 7. Every other type returns 0.
        switch (powerUp)
        {
            case ItemType.Shield:
                return 2;
            case ItemType.Magnet:
                return 3;
            case ItemType.Multiplier:
                return 4;
            case ItemType.Speed:
                return 7;
            default:
                return 0;
        }
    }

    void Awake()
    {
        Transform trans;
        if (this.character == null)
        {
            this.character = this.GetComponent<CharacterMotor>();
        }
        for (int i = 0; i < this.powerUps.Length; i++)
        {
            trans = (Transform)Instantiate(this.powerUps[i].transform);
            // Each branch reads type from the prefab still in the slot, and the slot is replaced
            // with the clone's component. After Awake the array therefore refers only to
            // instances.
            if (this.powerUps[i].type == ItemType.Leap)
            {
                this.powerUps[i] = trans.GetComponent<PowerUpLeap>();
            }
            else if (this.powerUps[i].type == ItemType.Flythrough)
            {
                this.powerUps[i] = trans.GetComponent<PowerUpFlythrough>();
            }
            else if (this.powerUps[i].type == ItemType.Magnet)
            {
                this.powerUps[i] = trans.GetComponent<PowerUpMagnet>();
            }
            else if (this.powerUps[i].type == ItemType.Multiplier)
            {
                this.powerUps[i] = trans.GetComponent<PowerUpMultiplier>();
            }
            else if (this.powerUps[i].type == ItemType.Shield)
            {
                this.powerUps[i] = trans.GetComponent<PowerUpShield>();
            }
            else if (this.powerUps[i].type == ItemType.Speed)
            {
                this.powerUps[i] = trans.GetComponent<PowerUpSpeed>();
            }
            else
            {
                this.powerUps[i] = trans.GetComponent<PowerUp>();
            }

            // attachTo is matched to powerUps by index. A missing or null slot leaves the clone
            // unparented at its instantiated pose.
            if (this.attachTo.Length > i && this.attachTo[i] != null)
            {
                trans.SetParent(this.attachTo[i], false);
                trans.localRotation = Quaternion.identity;
            }
            this.powerUps[i].Initialize();
        }
    }

    void OnDisable()
    {
        // If a delayed re-enable is pending when this component is disabled, all invokes are
        // cancelled and the objects are restored at once. This keeps them from being left on layer
        // 16.
        if (this.IsInvoking("ReEnableDisabledObjects"))
        {
            this.CancelInvoke();
            this.ReEnableDisabledObjects();
        }
    }

    public float Activate(ItemType itemType, bool fromInventory = false)
    {
        // Returns 0 and activates nothing while the character is dead, before the game starts or
        // while it is paused. It also returns 0 when no power-up has the requested type.
        if (this.character.state.dead || !Singlet<GameState>.Instance.gameStarted || Singlet<GameState>.Instance.gamePaused)
        {
            return 0f;
        }
        float duration = 0f;
        for (int i = 0; i < this.powerUps.Length; i++)
        {
            if (this.powerUps[i].type == itemType)
            {
                duration = this.powerUps[i].GetDuration();
                this.powerUps[i].Activate(duration, fromInventory);
                break;
            }
        }
        return duration;
    }

    /// <summary>
    /// Skips the started and paused checks and only refuses a dead character. It returns the given
    /// duration even when no power-up matches.
    /// </summary>
    public float Activate(ItemType itemType, float duration, bool fromInventory = false)
    {
        if (this.character.state.dead)
        {
            return 0f;
        }
        for (int i = 0; i < this.powerUps.Length; i++)
        {
            if (this.powerUps[i].type == itemType)
            {
                this.powerUps[i].Activate(duration, fromInventory);
                break;
            }
        }
        return duration;
    }

    public void Deactivate(ItemType itemType, float delay = 0f)
    {
        for (int i = 0; i < this.powerUps.Length; i++)
        {
            if (this.powerUps[i].type == itemType)
            {
                this.powerUps[i].Deactivate(delay);
                break;
            }
        }
    }

    /// <summary>
    /// Only active power-ups are sent Deactivate(0).
    /// </summary>
    public void DeactivateAll()
    {
        for (int i = 0; i < this.powerUps.Length; i++)
        {
            if (this.powerUps[i].isActive)
            {
                this.powerUps[i].Deactivate(0f);
            }
        }
    }

    public void AddToDisabledList(Collider col)
    {
        GameObject disabledObject = col.gameObject;
        disabledObject.layer = 16;
        this.disabledObjects.Add(disabledObject);

        MasterAudio.PlaySound3DAtTransformAndForget("whip", col.transform, 0.8f, UnityEngine.Random.Range(0.8f, 1.1f), 0f, "whip2");
    }

    public void PlaceProgressBar()
    {
        // A bar counts only if its power-up is active and its progressBar object exists and is
        // itself active.
        int numBarsActive = 0;
        List<int> barIndexes = new List<int>();
        for (int i = 0; i < this.powerUps.Length; i++)
        {
            if (this.powerUps[i].isActive && this.powerUps[i].progressBar != null && this.powerUps[i].progressBar.activeSelf)
            {
                numBarsActive++;
                barIndexes.Add(i);
            }
        }

        Vector2 barOffset;
        ScreenPlacement placement;
        float length = 0f;
        for (int i = 0; i < numBarsActive; i++)
        {
            // Each bar's length is divided by the number of visible bars. With two visible bars of
            // length 0.6, each is sized 0.3 and placed at x = i * 0.3 + progressBarOffset.x +
            // 0.05, so they sit side by side.
            length = this.powerUps[barIndexes[i]].theProgressBar.length / numBarsActive;
            this.powerUps[barIndexes[i]].theProgressBar.SetSize(length);
            placement = this.powerUps[barIndexes[i]].theProgressBar.GetComponent<ScreenPlacement>();
            if (placement != null)
            {
                barOffset = placement.offset;
                placement.offset = new Vector2((float)i * length + this.progressBarOffset.x + 0.05f, barOffset.y + this.progressBarOffset.y);
            }
        }
    }

    public void ReEnableDisabledObjectsDelayed(float delay)
    {
        this.Invoke("ReEnableDisabledObjects", delay);
    }

    public void ReEnableDisabledObjects()
    {
        this.ReEnableDisabledObjects(0f);
    }

    public void ReEnableDisabledObjects(float minDistance)
    {
        // A distance of 0 restores every tracked object. Any other value restores only those at
        // least that far from the character.
        if (minDistance == 0f)
        {
            for (int i = 0; i != this.disabledObjects.Count; i++)
            {
                if (this.disabledObjects[i] != null)
                {
                    this.disabledObjects[i].layer = 11;
                }
            }
        }
        else
        {
            // Squared distances avoid a square root. For example, minDistance 3 compares
            // sqrMagnitude against 9.
            float minDist = minDistance * minDistance;
            Vector3 position = this.character.transform.position;
            for (int i = 0; i != this.disabledObjects.Count; i++)
            {
                if (this.disabledObjects[i] != null && (position - this.disabledObjects[i].transform.position).sqrMagnitude >= minDist)
                {
                    this.disabledObjects[i].layer = 11;
                }
            }
        }
        // The list is emptied in both branches. Objects nearer than minDistance keep layer 16 and
        // are no longer tracked.
        this.disabledObjects.Clear();
    }

    public bool IsPowerActive(ItemType itemType)
    {
        for (int i = 0; i != this.powerUps.Length; i++)
        {
            if (this.powerUps[i].type == itemType && this.powerUps[i].isActive)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true if any active power-up has any of the given types. An empty argument list
    /// returns false.
    /// </summary>
    public bool IsPowerActive(params ItemType[] itemTypes)
    {
        for (int i = 0; i != this.powerUps.Length; i++)
        {
            if (this.powerUps[i].isActive)
            {
                for (int j = 0; j != itemTypes.Length; j++)
                {
                    if (this.powerUps[i].type == itemTypes[j])
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public bool IsAnyPowerActive()
    {
        for (int i = 0; i != this.powerUps.Length; i++)
        {
            if (this.powerUps[i].isActive)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsPullingPickupItems()
    {
        bool isPulling = false;
        for (int i = 0; i != this.powerUps.Length; i++)
        {
            // Unlike the other queries, this visits every power-up and ORs their pullActive flags.
            // An empty array gives false.
            isPulling |= this.powerUps[i].pullActive;
        }
        return isPulling;
    }

    public PowerUp GetPowerUp(ItemType itemType)
    {
        for (int i = 0; i != this.powerUps.Length; i++)
        {
            if (this.powerUps[i].type == itemType)
            {
                return this.powerUps[i];
            }
        }
        return null;
    }

    public bool IsSpeedActive()
    {
        PowerUpSpeed speed = (PowerUpSpeed)this.GetPowerUp(ItemType.Speed);
        // Counts as active only while the speed power-up is running and not in its resettingSpeed
        // phase.
        if (speed != null && speed.isActive && !speed.resettingSpeed)
        {
            return true;
        }
        return false;
    }
}
