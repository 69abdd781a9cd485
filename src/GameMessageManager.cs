/*
 * Shows short-lived messages made of an optional sprite and optional text on the UI camera's
 * layer, and keeps a pool of message objects for reuse. A caller takes a GameMessage from
 * GetAvailableMessage, fills its fields and passes it to DisplayMessage. DisplayMessage sets
 * placement, renderers and font, fixes the duration and adds the message to the messages list.
 * Each frame, Update moves object-anchored messages and removes those whose start time plus
 * duration has passed the game's elapsed time. Messages without an animator controller get a
 * FadeInOut coroutine that eases their alpha and offset over that duration.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameMessageManager : Singlet<GameMessageManager> {
	public Camera uiCamera;
	public Font defaultFont;
	public Material defaultFontMaterial;
	
	/// <summary>
	/// Layer of the UI camera's object, copied onto every message built here so the messages draw
	/// with that camera.
	/// </summary>
	private int layer;
	public int initialPoolSize = 2;
	
	public List<GameMessage> messages = new List<GameMessage>();
	/// <summary>
	/// Scratch list that Update fills with expired indexes in ascending order; it is cleared after
	/// each removal pass.
	/// </summary>
	private List<int> removeIndexes = new List<int>();
	
	private Stack<GameMessage> pool = new Stack<GameMessage>();
	
	void Awake () {
		if(defaultFont == null) {
			defaultFont = (Font)Resources.Load("Fonts/Subaccuz-Regular", typeof(Font));
		}
		
		if(defaultFontMaterial == null) {
			defaultFontMaterial = (Material)Resources.Load("Fonts/Subaccuz-Regular", typeof(Material));
		}
		if(uiCamera == null) {
			// Falls back to the object tagged UICamera; if no such object exists this throws,
			// because the layer is read from the camera right after.
			uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
		}
		
		layer = uiCamera.gameObject.layer;
		
		// Builds initialPoolSize messages with true, each set to the camera's layer and camera,
		// ready for GetAvailableMessage.
		for(int i = 0; i < initialPoolSize; i++) {
			var message = new GameMessage(true);
			message.SetObjectLayer(layer);
			message.SetSpriteCamera(uiCamera);
			pool.Push(message);
		}
	}
	
	// Update is called once per frame
	void Update () {
		var messagesCount = messages.Count;
		if(messagesCount == 0) {
			return;
		}
		
		var time = Singlet<GameState>.Instance.GetGameElapsedTime();
		int removeCounter = 0;
		
		
		for(int i = 0; i < messagesCount; i++) {
			
			if(messages[i].anchorPoint == GameMessageAnchor.Object) {
				messages[i].messageObject.transform.position = messages[i].creationAtObject.position;
			}
			
			// Expiry example: startTime 10 and duration 2 mean the message is removed on the first
			// frame where elapsed time is past 12.
			if(messages[i].startTime + messages[i].duration < time) {
				removeIndexes.Add(i);
				removeCounter++;
			}
		}
		
		if(removeCounter > 0) {
			// Walks expired indexes from last to first so that each RemoveAt leaves the indexes
			// still waiting unchanged; with 1 and 3 expired, removing 3 first keeps index 1
			// pointing at the right message.
			for(int i = removeCounter - 1; i >= 0; i--) {
				RemoveMessage(removeIndexes[i]);
			}
			
			removeIndexes.Clear();
		}
	}
	
	/// <summary>
	/// Reuses a pooled message after Reset; with an empty pool it builds one with false instead of
	/// true, on the same layer and camera as pooled ones.
	/// </summary>
	public GameMessage GetAvailableMessage() {
		GameMessage message;
		
		if(pool.Count > 0) {
			message = pool.Pop();
			message.Reset();
		}
		else {
			message = new GameMessage(false);
			message.SetObjectLayer(layer);
			message.SetSpriteCamera(uiCamera);
		}
		
		return message;
	}
	
	public void DisplayMessage(GameMessage message) {
		
		// CurrentPoint places the message at creationAtPoint; Object copies the target's position
		// once here, and Update keeps following the target only when anchorPoint is Object.
		if(message.creationAt == GameMessageAnchor.CurrentPoint) {
			message.messageObject.transform.position = message.creationAtPoint;
		}
		else if(message.creationAt == GameMessageAnchor.Object) {
			message.messageObject.transform.position = message.creationAtObject.position;
		}
		
		// Screen placement reads creationAtPoint's x and y as a screen offset, so for screen
		// messages that field acts as an offset, not a world position.
		if((message.creationAt == GameMessageAnchor.Screen || message.anchorPoint == GameMessageAnchor.Screen)) {
			message.screenPlacement.enabled = true;
			message.screenPlacement.position = message.screenPosition;
			message.screenPlacement.offset = new Vector2(message.creationAtPoint.x, message.creationAtPoint.y);
		}
		else {
			message.screenPlacement.enabled = false;
		}
		
		message.spriteRenderer.sprite = message.spriteObject;
		if(message.spriteRenderer.sprite != null) {
			message.spriteRenderer.enabled = true;
		}
		else {
			message.spriteRenderer.enabled = false;
		}
		
		if(!string.IsNullOrEmpty(message.text)) {
			message.textMeshRenderer.enabled = true;
			message.textMesh.text = message.text;
			message.textMesh.fontSize = message.textSize;
			message.textMesh.color = message.textColor;
			message.textMesh.characterSize = message.textCharacterSize;
			message.textMesh.alignment = message.textAlignment;
			message.textMesh.anchor = message.textAnchor;
			
			if(message.textFont != null) {
				message.textMesh.font = message.textFont;
				message.textMeshRenderer.sharedMaterial = message.textFont.material;
			}
			else {
				message.textMesh.font = defaultFont;
				message.textMeshRenderer.sharedMaterial = defaultFontMaterial;
			}
		}
		else {
			message.textMeshRenderer.enabled = false;
		}
		
		if(message.animatorController != null) {
			message.animator.enabled = true;
			message.animator.runtimeAnimatorController = message.animatorController;
			// Evaluating the animator with zero time makes it enter the new controller's state, so
			// the length read next belongs to that state on layer 0.
			message.animator.Update(0f);
			message.duration = message.animator.GetCurrentAnimatorStateInfo(0).length;
		}
		else {
			message.animator.enabled = false;
			
			// Without an animator, a zero duration becomes 2 seconds so the fade has a span to run
			// and Update can expire the message.
			if(message.duration == 0) {
				message.duration = 2;
			}
			StartCoroutine(FadeInOut(message));
		}
		
		message.startTime = Singlet<GameState>.Instance.GetGameElapsedTime();
		messages.Add(message);
	}
	
	public void RemoveMessage(GameMessage message) {
		if(message.reusable) {
			pool.Push(message);
		}

		messages.Remove(message);
	}
	
	/// <summary>
	/// Hides both renderers before the entry leaves the list; only reusable messages go back to the
	/// pool.
	/// </summary>
	public void RemoveMessage(int index) {
		messages[index].spriteRenderer.enabled = false;
		messages[index].textMeshRenderer.enabled = false;
		if(messages[index].reusable) {
			pool.Push(messages[index]);
		}

		messages.RemoveAt(index);
	}
	
	IEnumerator FadeInOut(GameMessage message) {
		
		if(message.duration == 0) {
			yield break;
		}
		
		var timer = 0.0f;
		// factor makes timer reach 1 after duration seconds: a duration of 2 at 60 frames per
		// second adds about 0.0083 per frame, so the loop runs about 120 frames.
		var factor = 1 / message.duration;
		var spriteRenderer = (SpriteRenderer)null;
		var textMaterial = (TextMesh)null;
		var objectMaterial = (Material)null;
		var alphaValue = 0.0f;
		
		// Child 0 of the message object holds the children named spriteObject and textObject, and
		// it is the node that moves.
		var parent = message.messageObject.transform.GetChild(0);
		
		// Each fade starts from the node's rest place under the message object, so a message shown
		// again does not start where its last move ended.
		var startPos = Vector3.zero;
		var endPos = startPos + message.moveOffset;
		
		var spriteColor = Color.black;
		var textColor = Color.black;
		var objectColor = Color.black;
		
		if(message.spriteObject != null) {
			spriteRenderer = parent.Find("spriteObject").GetComponent<SpriteRenderer>();
			if(spriteRenderer != null)
				spriteColor = spriteRenderer.color;
		}
		
		if(!string.IsNullOrEmpty(message.text)) {
			textMaterial = parent.Find("textObject").GetComponent<TextMesh>();
			if(textMaterial != null)
				textColor = textMaterial.color;
		}
		
		
		while (timer < 1.0f) {
			
			// Stops the fade if the message object was destroyed while fading.
			if(message.messageObject == null) {
				yield break;
			}
			
			timer += Time.deltaTime * factor;
			// Only alpha changes, and the RGB read before the loop is kept; Lerp clamps the eased
			// value into the 0 to 1 range.
			alphaValue = Mathf.Lerp(0.0f, 1.0f, Utils.Ease(timer, EaseType.OutInHex));
			
			if(spriteRenderer != null) {
				spriteRenderer.color = new Color(spriteColor.r, spriteColor.g, spriteColor.b, alphaValue);
			}
			
			if(textMaterial != null) {
				textMaterial.color = new Color(textColor.r, textColor.g, textColor.b, alphaValue);
			}
			
			if(objectMaterial != null) {
				objectMaterial.color = new Color(objectColor.r, objectColor.g, objectColor.b, alphaValue);
			}
			
			parent.localPosition = Vector3.Lerp(startPos, endPos, Utils.Ease(timer, EaseType.OutInCubic));
			yield return null;
		}
	}
	
	public bool IsMessageInUse(GameMessage message) {
		// True only while the message is in the displayed list; a message back in the pool gives
		// false.
		return messages.Contains(message);
	}
}
