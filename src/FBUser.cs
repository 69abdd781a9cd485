/*
 * Holds one Facebook user's details and caches their profile pictures by size. LoadProfileImage
 * downloads from the Graph picture URL through a WWWTextureLoader and attaches a handler for the
 * requested size. That handler stores the texture and raises OnProfileImageLoaded, and
 * GetProfileImage then reads from the cache. The event fires even when the download returns no
 * texture, so listeners must check GetProfileImage for null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FBUser {

	public string userId;
	public string userName;
	public string userEmail;
	public Int32 userScore;
	/// <summary>
	/// Only the latest loader is kept, so starting a second load replaces the reference to the
	/// first; OnDestroy destroys whichever is still set.
	/// </summary>
	private WWWTextureLoader loader;

	/// <summary>
	/// Filled only by the load handlers, and a size is stored at most once and never replaced.
	/// </summary>
	private Dictionary<FacebookProfileImageSize, Texture2D> profileImages = new Dictionary<FacebookProfileImageSize, Texture2D>();
	public event Action<FBUser> OnProfileImageLoaded; 

	public string GetProfileUrl(FacebookProfileImageSize size)
	{
		// The enum name becomes the type query value; for example, square gives ?type=square.
		return "https://graph.facebook.com/"+userId+"/picture?type=" + size.ToString();
	}

	public Texture2D GetProfileImage(FacebookProfileImageSize size)
	{
		if(profileImages.ContainsKey(size))
		{
			return profileImages[size];
		}
		return null;
	}

	public void LoadProfileImage(FacebookProfileImageSize size)
	{
		// A size that is already cached raises the event at once instead of downloading again.
		if(profileImages.ContainsKey(size))
		{
			Debug.LogWarning("Profile image already loaded, size: " + size);
			if(OnProfileImageLoaded != null)
			{
				OnProfileImageLoaded(this);
			}
			return;
		}

		// Each request gets its own loader, as a loader handles one load and then destroys itself.
		loader = WWWTextureLoader.Create();
		
		// A size outside these four cases gets no handler, so no event fires for it.
		switch(size)
		{
		case FacebookProfileImageSize.large:
			loader.OnLoad += OnLargeImageLoaded;
			break;
		case FacebookProfileImageSize.normal:
			loader.OnLoad += OnNormalImageLoaded;
			break;
		case FacebookProfileImageSize.small:
			loader.OnLoad += OnSmallImageLoaded;
			break;
		case FacebookProfileImageSize.square:
			loader.OnLoad += OnSquareImageLoaded;
			break;
		}

		Debug.Log("LOAD IMAGE URL: " + GetProfileUrl(size));

		loader.LoadTexture(GetProfileUrl(size));
	}

	private void OnSquareImageLoaded(Texture2D image)
	{
		// A null texture is not cached, but listeners are still notified.
		if(image != null)
		{
			if(!profileImages.ContainsKey(FacebookProfileImageSize.square))
			{
				profileImages.Add(FacebookProfileImageSize.square, image);
			}
		}
		if(OnProfileImageLoaded != null)
		{
			OnProfileImageLoaded(this);
		}
	}

	private void OnLargeImageLoaded(Texture2D image)
	{
		if(image != null)
		{
			if(!profileImages.ContainsKey(FacebookProfileImageSize.large))
			{
				profileImages.Add(FacebookProfileImageSize.large, image);
			}
		}

		if(OnProfileImageLoaded != null)
		{
			OnProfileImageLoaded(this);
		}
	}

	
	private void OnNormalImageLoaded(Texture2D image)
	{
		if(image != null)
		{
			if(!profileImages.ContainsKey(FacebookProfileImageSize.normal))
			{
				profileImages.Add(FacebookProfileImageSize.normal, image);
			}
		}

		if(OnProfileImageLoaded != null)
		{
			OnProfileImageLoaded(this);
		}
	}

	
	private void OnSmallImageLoaded(Texture2D image)
	{
		if(image != null)
		{
			if(!profileImages.ContainsKey(FacebookProfileImageSize.small))
			{
				profileImages.Add(FacebookProfileImageSize.small, image);
			}
		}

		if(OnProfileImageLoaded != null)
		{
			OnProfileImageLoaded(this);
		}
	}

	void OnDestroy()
	{
		if(loader != null)
		{
			GameObject.Destroy(loader);
		}
	}
}
