/*
 * Gives a scene object hit points and a break sequence. TakeDamage shakes the camera and subtracts
 * damage only for weapons whose type is fully contained in the weaponTypes flags. When health
 * reaches zero it calls BreakObject, which reveals the objects to show, hides the others, plays a
 * sound and raises OnBreak, then grants delayed score and bumps play-stat counters. Awake caches
 * the original layer, the initial active state of each hidden object and, optionally, a reflected
 * play-stats field. OnEnable uses those caches to restore the object for reuse, so Awake must have
 * run first.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class BreakableObstacle : MonoBehaviour
{
	public float shakeStrength = 1f;

	public float shakeDecay = 0.25f;

	public int weaponTargetWeight = 1;

	public int scorePoints = 50;

	public int startHealth = 1;

	public int health = 1;

	public bool instanceObjsToShow = true;

	public int creditAmount = 1;

	public CameraShake cameraShake;

	public GameObject targetObject;

	public bool golden;

	public bool broken;

	public bool damaged;

	public GameObject[] objsToShow;

	public GameObject[] objsToHide;

	public string masterBreakSound;

	public Renderer mainMesh;

	[EnumFlag] public WeaponType weaponTypes;

	public string playStatCredit;

	protected float inactiveTime = 1.5f;

	protected float timer;

	protected float animatorSpeed;

	protected FieldInfo fieldInfo;

	protected bool[] hideInitStates;

	protected int originalLayer;

	protected CharacterMotor player;

	protected Transform transform;

	public Action OnBreak;

	protected virtual void Awake()
	{
		transform = base.gameObject.transform;
		originalLayer = base.gameObject.layer;
		player = Singlet<GameState>.Instance.playerMotor;

		if ((cameraShake == null && Camera.main != null))
		{
			cameraShake = Camera.main.GetComponent<CameraShake>();
		}

		// When objsToShow are scene objects rather than prefabs to clone, they start hidden until
		// BreakObject reveals them.
		if ((!instanceObjsToShow))
		{
			for (int i = 0; i < objsToShow.Length; i++)
			{
				objsToShow[i].SetActive(false);
			}
		}

		// Recorded once, so that OnEnable can put each hidden object back to its authored active
		// state whenever the obstacle is reused.
		hideInitStates = new bool[objsToHide.Length];

		for (int j = 0; j < objsToHide.Length; j++)
		{
			hideInitStates[j] = objsToHide[j].activeSelf;
		}

		// Resolves a public field on the play stats object by the name held in playStatCredit.
		// TakeDamage casts its value to ObscuredUShort, so the named field must hold that type.
		if (!string.IsNullOrEmpty(playStatCredit))
		{
			fieldInfo = Singlet<GameState>.Instance.playStats.GetType().GetField(playStatCredit);
		}
	}

	protected virtual void OnEnable()
	{
		broken = false;
		base.gameObject.layer = originalLayer;
		health = startHealth;

		for (int i = 0; i < objsToHide.Length; i++)
		{
			objsToHide[i].SetActive(hideInitStates[i]);
		}
	}

	public void BreakObject()
	{
		// AllowPlayerThrough uses this same layer 16, and OnEnable restores originalLayer.
		base.gameObject.layer = 16;

		if (objsToShow.Length > 0)
		{
			// The first break clones the prefabs and overwrites the array with the clones. It then
			// clears the flag, so later breaks only move and reactivate those clones.
			if (instanceObjsToShow)
			{
				for (int i = 0; i < objsToShow.Length; i++)
				{
					objsToShow[i] = UnityEngine.Object.Instantiate(objsToShow[i], transform.position, transform.rotation);
				}
				instanceObjsToShow = false;
			}
			else
			{
				for (int j = 0; j < objsToShow.Length; j++)
				{
					// This local shadows the transform field; this.transform is the obstacle's own
					// transform.
					Transform transform = objsToShow[j].transform;
					transform.position = this.transform.position;
					transform.rotation = this.transform.rotation;
					objsToShow[j].SetActive(true);
				}
			}
		}

		if (objsToHide.Length > 0)
		{
			for (int k = 0; k < objsToHide.Length; k++)
			{
				objsToHide[k].SetActive(false);
			}
		}

		if (!string.IsNullOrEmpty(masterBreakSound))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(masterBreakSound, transform);
		}

		broken = true;

		if (OnBreak != null)
		{
			OnBreak();
		}
	}

	public virtual void TakeDamage(WeaponTrigger wt = null)
	{
		if (cameraShake != null)
		{
			cameraShake.Shake(shakeStrength, shakeDecay);
		}

		if ((wt != null))
		{
			// Damage applies only when every flag bit of the hitting weapon's type is also set in
			// weaponTypes. A weapon of an unlisted type deals nothing but still shakes the camera.
			if ((weaponTypes & wt.weaponType) == wt.weaponType)
			{
				health -= wt.damageAmount;
			}
		}
		else
		{
			// A null trigger counts as an instant kill.
			health = 0;
		}

		if (health <= 0)
		{
			BreakObject();

			if ((scorePoints > 0))
			{
				// Invoke finds GrantScorePoints by its name string and runs it 0.3 s later, so the
				// method name and this string must stay in step.
				Invoke("GrantScorePoints", 0.3f);
			}

			if ((fieldInfo != null))
			{
				ObscuredUShort val2 = (ObscuredUShort)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats);
				// The sum is cut to a ushort, so it wraps around: a stored 65535 plus a credit of
				// 1 becomes 0.
				val2 = (ObscuredUShort)(ushort)((ushort)val2 + (ushort)this.creditAmount);
				fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, val2);
			}

			if ((wt != null && wt.weaponType == WeaponType.Flyer))
			{
				Singlet<GameState>.Instance.playStats.syncedTakeDowns++;
			}

			if ((this.golden))
				Singlet<GameState>.Instance.playStats.goldenEnemies++;
		}
		else
		{
			// Set only by a hit that leaves health above zero.
			damaged = true;
		}
	}

	protected virtual IEnumerator AllowPlayerThrough()
	{
		// Moves the object to layer 16 and counts frame time in timer up to inactiveTime (1.5 s by
		// default). It then restores the original layer and zeroes timer for the next run.
		base.gameObject.layer = 16;

		while (timer < inactiveTime)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		base.gameObject.layer = originalLayer;
		timer = 0f;
	}

	protected virtual void OnDisable()
	{
		// Once the show objects are clones or scene objects, they are hidden again when this
		// obstacle is disabled; null entries are skipped.
		if (!instanceObjsToShow)
		{
			for (int i = 0; i < objsToShow.Length; i++)
			{
				if ((objsToShow[i] != null))
				{
					objsToShow[i].SetActive(false);
				}
			}
		}
	}

	protected virtual void GrantScorePoints()
	{
		// Takes a pooled message and shows, for example, "+50" in the middle of the screen for one
		// second, then adds the same points to the score.
		GameMessage availableMessage = Singlet<GameMessageManager>.Instance.GetAvailableMessage();
		availableMessage.text = "+" + scorePoints;
		availableMessage.creationAt = GameMessageAnchor.Screen;
		availableMessage.anchorPoint = GameMessageAnchor.Screen;
		availableMessage.screenPosition = ScreenPosition.Middle;
		availableMessage.creationAtPoint = new Vector3(0f, 0.1f, 0f);
		availableMessage.duration = 1f;
		availableMessage.textColor = new Color(0.38f, 0.95f, 1f);
		availableMessage.textCharacterSize = 0.045f;
		availableMessage.moveOffset = new Vector3(-0.5f, 1f, 0f);
		Singlet<GameMessageManager>.Instance.DisplayMessage(availableMessage);
		Singlet<GameState>.Instance.AddScore(scorePoints);
	}
}
