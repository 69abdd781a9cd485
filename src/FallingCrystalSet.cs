/*
 * Stages one falling crystal. Awake clones a randomly chosen prefab from crystals under this
 * transform and hides it. Release starts the effects and slides the smoke from (0,100,-100) to its
 * local origin over one second; after turnOnCrystalTime, ShowCrystal reveals the crystal, shakes
 * the camera and enables the damaging collider 0.05 s later. The sound plays soundDelay seconds
 * after release or after landing, depending on playSoundOnLand. ResetCrystal, run on enable, hides
 * everything and disables the collider so the set can be reused.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class FallingCrystalSet : MonoBehaviour
{
	public float turnOnCrystalTime = 0.5f;

	public GameObject fx;

	public GameObject fallingSmoke;

	public string soundName;

	public float soundDelay;

	public bool playSoundOnLand;

	public GameObject[] crystals;

	public Collider theCollider;

	[HideInInspector] public Transform transform;

	[HideInInspector] public CameraShake camShake;

	private GameObject theCrystal;

	private void Awake()
	{
		transform = base.gameObject.transform;

		if ((theCollider == null))
		{
			theCollider = base.GetComponent<Collider>();
		}

		// The crystal is chosen once per component, so a reused set keeps the same crystal.
		theCrystal = Instantiate<GameObject>(crystals[UnityEngine.Random.Range(0, crystals.Length)]);

		theCrystal.transform.SetParent(transform, false);
		theCrystal.SetActive(false);
	}

	private void OnEnable()
	{
		ResetCrystal();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			// Touching the enabled collider damages the player, passing the root object's name as
			// the damage source.
			Singlet<GameState>.Instance.playerMotor.TakeDamage(transform.root.name, 0f);
		}
	}

	public void Release()
	{
		if (!playSoundOnLand && !string.IsNullOrEmpty(soundName))
		{
			Invoke("PlaySound", soundDelay);
		}

		fallingSmoke.transform.localPosition = new Vector3(0, 100, -100);

		fx.SetActive(true);
		LeanTween.moveLocal(fallingSmoke, Vector3.zero, 1f);

		Invoke("ShowCrystal", turnOnCrystalTime);
	}

	private void ShowCrystal()
	{
		if (playSoundOnLand && !string.IsNullOrEmpty(soundName))
		{
			Invoke("PlaySound", soundDelay);
		}

		theCrystal.SetActive(true);

		if ((camShake != null))
		{
			camShake.Shake(0.5f, 0.05f);
		}

		Invoke("EnableCollider", 0.05f);
	}

	public void ResetCrystal()
	{
		if ((theCollider != null))
		{
			theCollider.enabled = false;
		}

		theCrystal.SetActive(false);
		fx.SetActive(false);
	}

	public void EnableCollider()
	{
		if ((theCollider != null))
		{
			theCollider.enabled = true;
		}
	}

	public void PlaySound()
	{
		// Plays at full volume with a pitch picked between 0.8 and 1.2.
		MasterAudio.PlaySound3DAtTransform(soundName, transform, 1f, UnityEngine.Random.Range(0.8f, 1.2f));
	}
}
