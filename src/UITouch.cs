using System;
using UnityEngine;
using TouchScript.Gestures;

/// <summary>
/// This class handles interaction for touch gestures for User Interface elements.
/// PressGestures are different from TapGesturegs in that the user does not need to release the item to trigger a method
/// around here, these classes are used for overriding to allow the user to touch wiht another finger and trigger more logic
/// </summary>
[RequireComponent( typeof( Collider ) )]
[RequireComponent( typeof( PressGesture ) )]
[RequireComponent( typeof( TransformGesture ) )]
public class UITouch : UIItem
{
	private PressGesture press;
	private TransformGesture pan;

	protected virtual void Awake()
	{
		press = GetComponent<PressGesture>();
		pan = GetComponent<TransformGesture>();
	}

	/// <summary>
	/// No null checks are needed here: RequireComponent guarantees both gestures exist.
	/// </summary>
	protected virtual void OnEnable()
	{
		press.Pressed += PressedHandler;
		pan.Transformed += PanHandler;
	}
	
	protected virtual void OnDisable()
	{
		if( press != null )
		{
			press.Pressed -= PressedHandler;
		}

		if( pan != null )
		{
			pan.Transformed -= PanHandler;
		}
	}

	protected virtual void PressedHandler( object sender, EventArgs e )
	{
		OnTouch();
	}

	/// <summary>
	/// Dragging calls OnTouch on every transform frame, so it fires repeatedly, not once per touch.
	/// </summary>
	protected virtual void PanHandler( object sender, EventArgs e )
	{
		OnTouch();
	}

	/// <summary>
	/// Fired by both press and pan, so overrides must allow many calls per touch.
	/// </summary>
	protected virtual void OnTouch()
	{
		if( Debug.isDebugBuild ) Debug.Log( "OnTouch must be overriden in the deriving class" );
	}
}
