/*
 * Plays a crystal fall when the required PlayerDistanceTrigger fires. An optional 3D sound and the
 * fx object start first, and after turnOnCrystalTime seconds the crystal appears and the main
 * camera shakes. Each time the object is enabled, the fx is hidden and the first active obstacle
 * variation is stored as the crystal and hidden until then.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(PlayerDistanceTrigger))]
public class CrystalFallTrigger : MonoBehaviour {
	public GameObject           fx;
	public float                turnOnCrystalTime;
	public PlayerDistanceTrigger playerDistanceTrigger;
	public Obstacle             obstacle;
	public string               soundName;

	private GameObject crystalGo;
	private CameraShake camShake;

	void Awake () {
		if (playerDistanceTrigger == null) playerDistanceTrigger = GetComponent<PlayerDistanceTrigger>();
		if (obstacle == null) obstacle = GetComponent<Obstacle>();
		camShake = Camera.main.GetComponent<CameraShake>();

		// Subscribed once in Awake, so the drop repeats each time the distance trigger fires.
		playerDistanceTrigger.Triggered += () => DropCrystal();
	}

	void DropCrystal () {
        if (!string.IsNullOrEmpty(soundName)) MasterAudio.PlaySound3DAtTransform(soundName, transform, 1f, Random.Range(0.8f, 1.2f), 0f, null, false, false);
		fx.SetActive(true);
        Invoke("ShowCrystal", turnOnCrystalTime);
	}
	void ShowCrystal() {
		crystalGo.SetActive(true);
		camShake.Shake(0.5f, 0.05f);
	}

	void OnEnable() {
		fx.SetActive(false);

		// Only the first variation that is active at enable time is stored; ShowCrystal later
		// shows it.
		for (int i = 0; i < obstacle.variations.Count; i++) {
			if (obstacle.variations[i].activeSelf) {
				crystalGo = obstacle.variations[i];
				crystalGo.SetActive(false);
				break;
			}
		}
	}
}
