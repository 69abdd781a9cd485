using UnityEngine;

/// <summary>
/// Softens a texture with a box blur: each pass averages every pixel with its neighbours within
/// radius along the rows, then along the columns; iterations repeats the pass, which brings the
/// result closer to a gaussian blur. Pixels beyond the edges repeat the edge pixel. The texture is
/// blurred in place and returned.
/// </summary>
public static class BlurImage
{
	public static Texture2D FastBlur(Texture2D image, int radius, int iterations)
	{
		if (image == null || radius < 1 || iterations < 1)
			return image;

		int width = image.width;
		int height = image.height;
		Color[] pixels = image.GetPixels();
		Color[] rows = new Color[pixels.Length];

		for (int i = 0; i < iterations; i++)
		{
			// Rows from pixels into rows, then columns from rows back into pixels.
			for (int y = 0; y < height; y++)
				BlurLine(pixels, rows, y * width, 1, width, radius);

			for (int x = 0; x < width; x++)
				BlurLine(rows, pixels, x, width, height, radius);
		}

		image.SetPixels(pixels);
		image.Apply();
		return image;
	}

	/// <summary>
	/// Blurs one line of count pixels starting at start, step apart, from source into target with
	/// a running sum over the window [i - radius, i + radius].
	/// </summary>
	static void BlurLine(Color[] source, Color[] target, int start, int step, int count, int radius)
	{
		float size = 2 * radius + 1;
		float r = 0f, g = 0f, b = 0f, a = 0f;

		for (int k = -radius; k <= radius; k++)
		{
			Color c = source[start + Mathf.Clamp(k, 0, count - 1) * step];
			r += c.r; g += c.g; b += c.b; a += c.a;
		}

		for (int i = 0; i < count; i++)
		{
			target[start + i * step] = new Color(r / size, g / size, b / size, a / size);

			Color entering = source[start + Mathf.Min(i + radius + 1, count - 1) * step];
			Color leaving = source[start + Mathf.Max(i - radius, 0) * step];
			r += entering.r - leaving.r;
			g += entering.g - leaving.g;
			b += entering.b - leaving.b;
			a += entering.a - leaving.a;
		}
	}
}
