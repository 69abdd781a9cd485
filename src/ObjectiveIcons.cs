/*
 * Persistent singleton that loads every sprite under a Resources path once and serves them by
 * sprite name or array index; each lookup runs the same guarded initialization, so it works even
 * if called before Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectiveIcons : Singlet<ObjectiveIcons> 
{
	[SerializeField]
	private            Sprite[]             spriteList;

	private            bool                 inited;

	[SerializeField]
	private            string               textureResourcePath = "UI/objectiveAtlas";
	
	public             Dictionary<string, Sprite>   sprites = new Dictionary<string, Sprite>();

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Init();
	}

	private void Init()
	{
		if (inited) return;

		if (!string.IsNullOrEmpty(textureResourcePath)) 
		{
			spriteList = Resources.LoadAll<Sprite>(textureResourcePath);
		}

		if (spriteList != null) 
		{
			for (int i = 0; i < spriteList.Length; i++) 
			{
				// Dictionary.Add throws if two loaded sprites share a name.
				sprites.Add(spriteList[i].name, spriteList[i]);
			}
		}

		inited = true;
	}

	public Sprite Get(string name)
	{
		Init();

		Sprite theTexture;

		if (sprites.TryGetValue(name, out theTexture))
		{
			return theTexture;
		}
		else
		{
			return null;
		}
	}

	public Sprite Get(int index)
	{
		Init();

		// Indexes spriteList, which the Resources load replaces whenever the path is set.
		return (index >= 0 && index < spriteList.Length) ? spriteList[index] : null;
	}

}
