/*
 * Forwards a TapGesture's Tapped event to the overridable OnTap. It subscribes in OnEnable and
 * unsubscribes in OnDisable, so taps are ignored while the object is disabled.
 */
using System;
using UnityEngine;
using TouchScript.Gestures;

/// <summary>
/// This class handles a tap gesture for a UI element
/// </summary>
[RequireComponent( typeof( TapGesture ) )]
public class UITapButton : UIItem
{
	public TapGesture tapGesture;

	protected virtual void Awake()
	{
		// Always replaces any gesture assigned in the inspector with the one on this object.
		tapGesture = GetComponent<TapGesture>();
	}

	protected virtual void OnEnable()
	{
		if( tapGesture != null )
		{
			tapGesture.Tapped += HandleTapped;
		}
	}

	protected virtual void OnDisable()
	{
		if( tapGesture != null )
		{
			tapGesture.Tapped -= HandleTapped;
		}
	}

	protected virtual void HandleTapped( object sender, EventArgs e )
	{
		OnTap();
	}

	protected virtual void OnTap()
	{
		if( Debug.isDebugBuild ) Debug.Log( "OnTap must be overriden in the deriving class" );
	}
}
