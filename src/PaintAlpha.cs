/*
 * Adds a brush's alpha into a square region of the material's _BlendTex texture, sized from two
 * raycast hits: the UV distance between the hits sets the square, and the brush is stretched over
 * it. Start must run first so the texture reference exists.
 */
using UnityEngine;

public class PaintAlpha : MonoBehaviour 
{
	private Texture2D texture; //reference only
	public Texture2D brush;
	
	void Start()
	{
		texture = (Texture2D)GetComponent<Renderer>().material.GetTexture("_BlendTex");
	}
	
	public void Paint(Vector3 minRayOrigin, Vector3 maxRayOrigin)
	{
		if (Debug.isDebugBuild) 
		{
			Debug.Log(minRayOrigin.ToString() + " | " + maxRayOrigin.ToString());
		}

		RaycastHit hitMin;

		// Both rays go straight along +Z for 2 units; a miss from either origin paints nothing.
		if (!Physics.Raycast(minRayOrigin, Vector3.forward, out hitMin, 2f))
		{
			return;
		}

		RaycastHit hitMax;
		
		if (!Physics.Raycast(maxRayOrigin, Vector3.forward, out hitMax, 2f))
		{
			return;
		}

		Renderer r = hitMin.collider.GetComponent<Renderer> ();
		MeshCollider meshCollider = hitMin.collider as MeshCollider;
		//we need to check a few things to avoid crash for null reference and UV issues
		if(r == null || r.sharedMaterial == null || r.sharedMaterial.mainTexture == null || meshCollider == null) 
		{
			return;
		}
		
		Vector2 pixelMinUV = hitMin.textureCoord;
		Vector2 pixelMaxUV = hitMax.textureCoord;

		// Turns UVs into pixel coordinates of the blend texture, e.g. UV (0.5, 0.5) on a 512x512
		// texture becomes (256, 256).
		pixelMinUV.x *= texture.width;
		pixelMinUV.y *= texture.height;
		pixelMaxUV.x *= texture.width;
		pixelMaxUV.y *= texture.height;

		int differnceInXAxis = (int)Mathf.Abs(pixelMaxUV.x - pixelMinUV.x);
		int differenceInYAxis = (int)Mathf.Abs(pixelMaxUV.y - pixelMinUV.y);

		int largestDifference = differnceInXAxis;

		if (differenceInYAxis > differnceInXAxis)
		{
			largestDifference = differenceInYAxis;
		}

		// The square is eight times the larger span and starts four spans before the min hit:
		// spans 10 and 5 give a square of 80 starting at 256 - 40 = 216.
		largestDifference *= 4;

		Vector2 startingUV = new Vector2(pixelMinUV.x - largestDifference, pixelMinUV.y - largestDifference);
		largestDifference *= 2;
		// The size is capped to the texture, and the start is clamped so the whole square lies
		// inside the texture, as GetPixels and SetPixels require.
		largestDifference = Mathf.Min(largestDifference, texture.width, texture.height);
		startingUV.x = Mathf.Clamp(startingUV.x, 0, texture.width - largestDifference);
		startingUV.y = Mathf.Clamp(startingUV.y, 0, texture.height - largestDifference);

		if (Debug.isDebugBuild) 
		{
			Debug.Log("painting stars - " + startingUV.ToString() + " | " + largestDifference.ToString());
		}

		Color[] pixels = texture.GetPixels((int)startingUV.x, (int)startingUV.y, largestDifference, largestDifference);
		
		Color[] brushPixels = brush.GetPixels();

		float brushWidthFactor = (float)(brush.width)/largestDifference;
		float brushHeightFactor = (float)(brush.height)/largestDifference;

		if (Debug.isDebugBuild) 
		{
			Debug.Log(brushWidthFactor.ToString() + " - " + brushHeightFactor.ToString());
		}

		int brushPixelIndex = 0;
		float floatIndex = 0;

		int currentIndex = 0;

		for (int i = 0; i < largestDifference; i++)
		{
			for (int j = 0; j < largestDifference; j++)
			{
				// floatIndex walks brush pixels at brush.width/size per target pixel, so the brush
				// is scaled to the square; alpha is summed and clamped to 0..1.
				currentIndex = Mathf.FloorToInt(floatIndex);
				pixels[brushPixelIndex].a = Mathf.Clamp01(pixels[brushPixelIndex].a + brushPixels[currentIndex].a);
				brushPixelIndex++;
				floatIndex += brushWidthFactor;
			}

			floatIndex = Mathf.Floor(i * brushHeightFactor) * brush.width;
		}

		texture.SetPixels((int)startingUV.x, (int)startingUV.y, largestDifference, largestDifference, pixels);
		texture.Apply();
	}

}
