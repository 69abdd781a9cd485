using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class serves as the base class for any element added as to the store's scrolling list item.
/// </summary>
public class UIStoreItem : MonoBehaviour
{
	public int itemId;

	// Default store buttons.
	public Button button;
	public Image image;
	public Sprite[] imageSprites;
	public GameObject specialBanner;
	public Text specialBannerText;
	
	/// <summary>
	/// Initialize behaviour with the specified id and also store that id as a member variable.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public virtual bool Init( int id )
	{
		itemId = id;

		// Store the id first, so that overrides of Init() can read itemId.
		return Init();
	}
	
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public virtual bool Init()
	{
		return true;
	}

	/// <summary>
	/// Controls the displaying of images in the store items
	/// </summary>
	/// <param name="spriteName"></param>
	protected virtual void SetItemImage( string spriteName )
	{
		if( image == null )
		{
			return;
		}

		// Matches by sprite name and uses the first hit. With no match the current sprite is left
		// as it is.
		foreach( Sprite sprite in imageSprites )
		{
			if( sprite.name == spriteName )
			{
				image.sprite = sprite;
				break;
			}
		}
	}
}
