/*
 * Serializable description of an on-screen message, plus the scene objects that show it. The
 * constructor builds a root with ScreenPlacement, an animNode child with an Animator, and sprite
 * and text children beneath that, and exposes their components through hidden fields. Reset
 * restores the descriptive settings to defaults but keeps those objects, so an instance can be
 * filled again.
 */
using System;
using UnityEngine;

[Serializable]
public class GameMessage {
	public GameMessageAnchor creationAt;
	public Vector3 creationAtPoint;
	public Transform creationAtObject;
	public ScreenPosition screenPosition;
	public GameMessageAnchor anchorPoint;
	public Sprite spriteObject;
	public string text;
	public Font textFont;
	public int textSize = 64;
	public float textCharacterSize = 0.03f;
	public Color textColor = Color.white;
	public TextAlignment textAlignment = TextAlignment.Center;
	public TextAnchor textAnchor = TextAnchor.MiddleCenter;
	public Vector3 moveOffset;
	public RuntimeAnimatorController animatorController;
	public float duration;
	[HideInInspector]
	public float startTime = 0;

	[HideInInspector]
	public GameObject messageObject;
	[HideInInspector]
	public ScreenPlacement screenPlacement;
	[HideInInspector]
	public SpriteRenderer spriteRenderer;
	[HideInInspector]
	public TextMesh textMesh;
	[HideInInspector]
	public Renderer textMeshRenderer;
	[HideInInspector]
	public Animator animator;

	[HideInInspector]
	public bool reusable = false;
	/// <summary>
	/// reusable comes from this argument, and Reset leaves it unchanged.
	/// </summary>
	public GameMessage(bool canBeReused = false) {
		messageObject = new GameObject("onScreenMessages");
		GameObject animatorObject = new GameObject ("animNode");
		Transform animatorTransform = animatorObject.transform;
		animatorTransform.SetParent (messageObject.transform);
		animator = animatorObject.AddComponent<Animator>();

		screenPlacement = messageObject.AddComponent<ScreenPlacement> ();
		// Runs in the constructor, so it copies initial values: the default screenPosition and a
		// (0,0) offset from the still-zero creationAtPoint. Later field changes do not reach
		// screenPlacement.
		screenPlacement.position = screenPosition;
		screenPlacement.offsetType = ScreenPlacementType.Percent;
		screenPlacement.zOffset = 7f;
		screenPlacement.offset = new Vector2(creationAtPoint.x, creationAtPoint.y);

		GameObject spriteObject = new GameObject ("spriteObject");
		// Passing false keeps the local transform, so the sprite and text sit at animNode's
		// origin.
		spriteObject.transform.SetParent (animatorTransform, false);
		spriteRenderer = spriteObject.AddComponent<SpriteRenderer> ();
		GameObject textObject = new GameObject ("textObject");
		textObject.transform.SetParent (animatorTransform, false);
		textMesh = textObject.AddComponent<TextMesh> ();
		textMeshRenderer = textMesh.GetComponent<Renderer> ();
		reusable = canBeReused;
	}

	public void Reset() {
		creationAt = GameMessageAnchor.World;
		creationAtPoint = Vector3.zero;
		creationAtObject = null;
		screenPosition = ScreenPosition.UpperLeft;
		anchorPoint = GameMessageAnchor.World;
		spriteObject = null;
		text = null;
		textFont = null;
		textSize = 64;
		textCharacterSize = 0.03f;
		textColor = Color.white;
		textAlignment = TextAlignment.Center;
		textAnchor = TextAnchor.MiddleCenter;
		moveOffset = Vector3.zero;
		animatorController = null;
		duration = 0;
		startTime = 0;
	}

	/// <summary>
	/// Sets the layer on the root, sprite and text objects, but not on animNode.
	/// </summary>
	public void SetObjectLayer(int layerNumber) {
		this.messageObject.layer = layerNumber;
		this.spriteRenderer.gameObject.layer = layerNumber;
		this.textMesh.gameObject.layer = layerNumber;
	}

	public void SetSpriteCamera(Camera cam) {
		screenPlacement.renderingCamera = cam;
	}
}
