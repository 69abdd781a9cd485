/*
 * When a level module with hideable objects is enabled, all of them are shown again, and then the
 * level builder's last active module is checked. If that module's name starts with "Patio00", one
 * hideable object on each side of the join is hidden. Otherwise, if an allowed offset is set, this
 * module is shifted at random.
 */
using UnityEngine;

public class PatioModule : MonoBehaviour
{
	public LevelModule levelModule;

	protected Transform transform;

	void Awake ()
	{
		if (levelModule == null)
			levelModule = GetComponent<LevelModule> ();

		transform = gameObject.transform;
	}

	void OnEnable ()
	{
		if (levelModule.hideableObjects.Length > 0)
		{
			foreach(GameObject go in levelModule.hideableObjects)
			{
				if(!go.activeSelf)
					go.SetActive(true);
			}

			int i = Singlet<LevelBuilder>.Instance.activeModules.Count;

			if(i > 0)
			{
				// Hides this module's first hideable object and the previous module's second, so
				// the previous module needs at least two.
				if(Singlet<LevelBuilder>.Instance.activeModules[i - 1].name.StartsWith("Patio00"))
				{
					levelModule.hideableObjects[0].SetActive(false);
					Singlet<LevelBuilder>.Instance.activeModules[i - 1].GetComponent<LevelModule>().hideableObjects[1].SetActive(false);
				}
				else if(levelModule.allowedOffset != Vector3.zero)
				{
					// The integer Random.Range excludes 4, giving 0 to 3: 0 keeps the position, 1
					// raises it by the y offset, 2 moves it by the z offset along the local axes,
					// and 3 does both.
					int random = Random.Range(0, 4);

					Vector3 v = Vector3.zero;

					if(random == 1)
					{
						v = new Vector3(0f, levelModule.allowedOffset.y, 0f);
					}
					else if(random == 2)
					{
						v = transform.TransformDirection(new Vector3(0f, 0f, levelModule.allowedOffset.z));
					}
					else if(random == 3)
					{
						v = transform.TransformDirection(new Vector3(0f, levelModule.allowedOffset.y, levelModule.allowedOffset.z));
					}

					transform.localPosition += v;
				}
			}
		}
	}
}
