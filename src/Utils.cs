/*
 * Static helpers shared across the game: in-place Vector3 rotations, easing curves, screen and
 * camera capture into textures, quad mesh building, digit-to-char conversion, Animator parameter
 * resets, deep cloning and bounds merging. Most methods stand alone. IntToCharArray and other
 * scripts index numberChars, and ScreenCapture depends on ScaleTexture.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class Utils {

	/// <summary>
	/// Rotates v in place about the X axis by angle in radians. For example, (0,1,0) at π/2 becomes
	/// (0,0,1). The original y and z go into temporaries because v.y is overwritten before v.z is
	/// computed.
	/// </summary>
	public static void RotateX( this ref Vector3 v, float angle ) {
		float sin = Mathf.Sin (angle);
		float cos = Mathf.Cos (angle);		
		
		float ty = v.y;
		float tz = v.z;
		v.y = (cos * ty) - (sin * tz);
		v.z = (cos * tz) + (sin * ty);
	}
		
	/// <summary>
	/// Same idea about Y: (1,0,0) at π/2 becomes (0,0,-1).
	/// </summary>
	public static void RotateY( this ref Vector3 v, float angle ) {
		float sin = Mathf.Sin (angle);
		float cos = Mathf.Cos (angle);		
		
		float tx = v.x;
		float tz = v.z;
		v.x = (cos * tx) + (sin * tz);
		v.z = (cos * tz) - (sin * tx);
	}
	
	/// <summary>
	/// Same idea about Z: (1,0,0) at π/2 becomes (1,0,0) → (0,1,0).
	/// </summary>
	public static void RotateZ( this ref Vector3 v, float angle ) {
		float sin = Mathf.Sin (angle);
		float cos = Mathf.Cos (angle);		
		
		float tx = v.x;
		float ty = v.y;
		v.x = (cos * tx) - (sin * ty);
		v.y = (cos * ty) + (sin * tx);
	}
	
	/// <summary>
	/// Maps t, normally in [0,1], onto a curve chosen by easeType. Lerp clamps In and Out to [0,1].
	/// The OutIn variants remap t to [-1,1] first. Odd powers run 0 → 0.5 → 1 over t = 0, 0.5, 1,
	/// while even powers run 0 → 1 → 0. Unmatched types fall through to linear.
	/// </summary>
	public static float Ease( float t, EaseType easeType ) {
		if (easeType == EaseType.Linear) {
			return t;
		}
		
		if (easeType == EaseType.In) {
			return Mathf.Lerp(0, 1, 1 - Mathf.Cos(t * Mathf.PI * 0.5f));
		}
		
		if (easeType == EaseType.Out) {
			return Mathf.Lerp(0, 1, Mathf.Sin(t * Mathf.PI * 0.5f));
		}
		
		if (easeType == EaseType.InOut) {
			return Mathf.SmoothStep(0, 1, t);
		}
		
		if (easeType == EaseType.OutInQuad) {
			// Two half curves joined at t = 0.5. For example, t = 0.25 gives 0.125, and t = 0.75
			// gives 0.875.
			t *= 2;
			if (t < 1) {
				return t * t * .5f;
			} else {
				--t;
				return t * (2 - t) * .5f + .5f;
			}
		}
		
		if (easeType == EaseType.OutInCubic) {
			t = 2 * t - 1;
			return (t*t*t + 1) * .5f;
		}
		
		if (easeType == EaseType.OutInQuart) {
			t = 2 * t - 1;
			return -(t*t*t*t) + 1;
		}
		
		if (easeType == EaseType.OutInQuint) {
			t = 2 * t - 1;
			return (t*t*t*t*t + 1) * .5f;
		}
		
		if (easeType == EaseType.OutInHex) {
			t = 2 * t - 1;
			return -(t*t*t*t*t*t) + 1;
		}
		
		if (easeType == EaseType.OutInHept) {
			t = 2 * t - 1;
			return (t*t*t*t*t*t*t + 1) * .5f;
		}
		
		if (easeType == EaseType.OutInOcto) {
			t = 2 * t - 1;
			return -(t*t*t*t*t*t*t*t) + 1;
		}
		
		if (easeType == EaseType.Peak) {
			
			// Parabola that is 0 at both ends and 1 at t = 0.5.
			float t2 = 2 * t - 1;
			return 1 - (t2 * t2);
		}
		
		return t;
	}
	
	public static Camera CreateUICamera () {
		// Instantiates the "UI/UICamera" prefab from Resources and returns its Camera component.
		GameObject cobj = (GameObject) GameObject.Instantiate(Resources.Load("UI/UICamera"));
		if (cobj != null)
			return cobj.GetComponent<Camera>();
		return null;
	}

	public static void ScreenCapture(string filename) {
			// Create a texture the size of the screen, RGB24 format
		Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);

			// Read screen contents into the texture
		tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		
		// The capture is resampled to a fixed 1024×576 regardless of screen size before being
		// encoded as PNG.
		Texture2D newTex = ScaleTexture(tex, (int)(1024), (int)(576));
		
		var bytes = newTex.EncodeToPNG();
		File.WriteAllBytes(filename, bytes);
	}
	
	public static Texture2D ScaleTexture (Texture2D source, int targetWidth, int targetHeight) { 
        Texture2D result = new Texture2D (targetWidth, targetHeight, source.format, true); 
        Color[] pixels = result.GetPixels (0); 
        // This simplifies to 1/targetWidth, so each output pixel samples the source at the same
        // fractional position.
        float incX = (1.0f / source.width) * ((float) source.width / targetWidth); 
        float incY = (1.0f / source.height) * ((float) source.height / targetHeight); 
        for (int i = 0; i < pixels.Length; i++) { 
			// Pixel i sits in column i % targetWidth and row i / targetWidth. With a width of
			// 1024, i = 1025 samples at u = 1/1024, v = 1/height.
			pixels [i] = source.GetPixelBilinear (incX * ((float) i % targetWidth), incY * Mathf.Floor (i / targetWidth)); 
        } 
        result.SetPixels (pixels, 0); 
        result.Apply (); 
        return result; 
	} 
	
	public static Texture2D CaptureScreen(Camera cam, float scale = 1) {
		// ScreenSpace supplies the base size, and scale multiplies it. For example, 0.5 halves
		// both dimensions before truncation to int.
		int width = (int)(ScreenSpace.width * scale);
		int height = (int)(ScreenSpace.height * scale);
		
		RenderTexture rt = new RenderTexture (width, height, 24);
		Texture2D newTex = new Texture2D (width, height, TextureFormat.RGB24, false); 		
		
		// The camera draws into the temporary target, and the pixels are read back while that
		// target is active. Both bindings are cleared before the RenderTexture is destroyed.
		cam.targetTexture = rt; 
		cam.Render (); 

		RenderTexture.active = rt;
		newTex.ReadPixels(new Rect (0, 0, width, height), 0, 0);
        newTex.Apply ();		

		cam.targetTexture = null; 
		RenderTexture.active = null; 
		GameObject.Destroy (rt);
		
		return newTex;
	}
	
	public static Texture2D CaptureScreen(Camera[] cams, float scale = 1) {
		int width = (int)(ScreenSpace.width * scale);
		int height = (int)(ScreenSpace.height * scale);
		
		RenderTexture rt = new RenderTexture (width, height, 24);
		Texture2D newTex = new Texture2D (width, height, TextureFormat.RGB24, false); 
		
		// Every camera renders in array order into the same RenderTexture, so later cameras draw
		// over what earlier ones left, subject to their own clear settings.
		for(int i = 0; i < cams.Length; ++i) {
			cams[i].targetTexture = rt; 
			cams[i].Render (); 
			cams[i].targetTexture = null;
		}
		
		RenderTexture.active = rt;
		newTex.ReadPixels(new Rect (0, 0, width, height), 0, 0);
        newTex.Apply ();		

		RenderTexture.active = null; 
		GameObject.Destroy (rt);
		
		return newTex;
	}
	
	/// <summary>
	/// Digits 0–9 occupy indices 0–9, so a digit value indexes its own character. Indices 10, 11
	/// and 12 hold a space, a colon and a slash.
	/// </summary>
	public static char[] numberChars = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ' ', ':', '/'};

	public static GameObject CreateQuad (float width = 1, float height = 1) {
		Mesh quadMesh = BuildQuad (width, height);
		quadMesh.name = "Quad Mesh";

		GameObject quadObj = new GameObject("Quad");
		MeshFilter mf = quadObj.AddComponent<MeshFilter>();
		mf.sharedMesh = quadMesh;
			
		quadObj.AddComponent<MeshRenderer>();
		return quadObj;
	}
	/// <summary>
	/// Builds a width×height quad centred on the origin in the z = 0 plane. Both triangles wind
	/// clockwise when seen from -z, which matches the Vector3.back normals.
	/// </summary>
	public static Mesh BuildQuad (float width, float height) {
		Mesh mesh = new Mesh ();
		
		Vector3[] vertices = new Vector3[4];
		
		float z = 0;
		float halfHeight = height * 0.5f;
		float halfWidth = width * 0.5f;
		
		vertices[0] = new Vector3 (-halfWidth, -halfHeight, z);
		vertices[1] = new Vector3 (-halfWidth,  halfHeight, z);
		vertices[2] = new Vector3 ( halfWidth, -halfHeight, z);
		vertices[3] = new Vector3 ( halfWidth,  halfHeight, z);
		
		Vector2[] uv = new Vector2[vertices.Length];
		
		uv[0] = new Vector2 (0, 0);
		uv[1] = new Vector2 (0, 1);
		uv[2] = new Vector2 (1, 0);
		uv[3] = new Vector2 (1, 1);
		
		int[] triangles = new int[] {
			0,  1,  2,
			3,  2,  1,
		};
		
		Vector3[] normals = new Vector3[vertices.Length];
		
		for (int i = 0; i < normals.Length; i++) {
			normals[i] = Vector3.back;
		}
		
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.normals = normals;
		
		return mesh;
	}
	
	public static string Truncate( this string value, int maxLength ) {
    	// Null or empty input is returned unchanged. A negative maxLength reaches Substring, which
    	// throws ArgumentOutOfRangeException.
    	if (string.IsNullOrEmpty(value)) return value;
    	return value.Length <= maxLength ? value : value.Substring(0, maxLength); 
	}

	public static Texture2D GetTexture2DFromByteArray(byte[] img) {
		// Delegates decoding entirely to the GoogleMobileAds utility.
		return GoogleMobileAds.Common.Utils.GetTexture2DFromByteArray(img);
	}
	
	/*
	 * Animator
	 */
	public static void ResetAnimatorParameters(Animator anim) {
		for(int i = 0; i < anim.parameterCount; ++i ) {
			ResetAnimatorParameterValue(anim, i);
		}
	}
	
	/// <summary>
	/// Sets one parameter back to its controller default. A trigger whose default is true is fired;
	/// otherwise it is reset.
	/// </summary>
	public static void ResetAnimatorParameterValue(Animator anim, int paramIndex) {
		AnimatorControllerParameter parameter = anim.GetParameter(paramIndex);
		
		if(parameter.type == AnimatorControllerParameterType.Bool)
			anim.SetBool(parameter.nameHash, parameter.defaultBool);
		else if(parameter.type == AnimatorControllerParameterType.Float)
			anim.SetFloat(parameter.nameHash, parameter.defaultFloat);
		else if(parameter.type == AnimatorControllerParameterType.Int)
			anim.SetInteger(parameter.nameHash, parameter.defaultInt);
		else if(parameter.type == AnimatorControllerParameterType.Trigger) {
			if(parameter.defaultBool) {
				anim.SetTrigger(parameter.nameHash);
			} else {
				anim.ResetTrigger(parameter.nameHash);
			}
		}
	}
	
	/// <summary>
	/// Round-trips obj through BinaryFormatter into a fresh object graph. Every type reached must
	/// be serializable, or Serialize throws. The stream is rewound before reading.
	/// </summary>
	public static object DeepClone (object obj) {
		object objResult = null;
     
		using (MemoryStream ms = new MemoryStream ()) {
			BinaryFormatter bf = new BinaryFormatter ();	
			bf.Serialize (ms, obj);

			ms.Position = 0;
			objResult = bf.Deserialize (ms);
		}

		return objResult;
	}
	
	/// <summary>
	/// Writes num's decimal digits into result, reusing the buffer only when its length already
	/// matches. For 305, the divisors 100, 10 and 1 give digits 3, 0 and 5. Expects num ≥ 0,
	/// because a negative num gives a negative index.
	/// </summary>
	public static char[] IntToCharArray (int num, char[] result = null) {
		int numLength = GetIntLength (num);
		if (result == null || result.Length != numLength) {
			result = new char[numLength];
		}
		for (int i = 0; i < numLength; ++i) {
			result [i] = numberChars [(num / (int)Mathf.Pow (10, numLength - 1 - i)) % 10];
		}
		return result;
	}

	/// <summary>
	/// Counts decimal digits: 0 and 9 give 1, 10 gives 2, 12345 gives 5.
	/// </summary>
	public static int GetIntLength(int num) {
		int cnt = 1;
		while (num >= 10) {	// puts in roughly (log n) times
			num /= 10;
			cnt++;
		}
		return cnt;
	}
	
	/// <summary>
	/// GetComponentsInChildren includes obj's own renderer, so it is skipped here. The starting
	/// zero-size box always keeps obj's position inside the result.
	/// </summary>
	public static Bounds GetChildrenBounds (GameObject obj) {
		Renderer render = obj.GetComponent<Renderer> ();
		Renderer[] items = obj.GetComponentsInChildren<Renderer> ();
		
		Bounds local = new Bounds (obj.transform.position, Vector3.zero);
		
		for (int i = 0; i < items.Length; i++) {
			if (items [i] != null && items [i] != render) {
				local.Encapsulate (items [i].bounds);
			}
		}
		
		return local;
	}
	
	/// <summary>
	/// Null entries are skipped. The result always contains center, even when no renderer is
	/// present.
	/// </summary>
	public static Bounds GetRendererBounds (Renderer[] renderers, Vector3 center) {
		Bounds local = new Bounds (center, Vector3.zero);
		
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers [i] != null) {
				local.Encapsulate (renderers [i].bounds);
			}
		}
		
		return local;
	}
}
