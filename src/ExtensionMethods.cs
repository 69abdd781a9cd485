using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers: a recursive child search by name, colours packed as ARGB ints (the StarColor
/// column of Stars), and an in-place shuffle.
/// </summary>
public static class ExtensionMethods
{
	/// <summary>
	/// Searches every descendant, depth first, for one with that name; false and null when none.
	/// </summary>
	public static bool FindChildRecursive(this Transform parent, string name, out Transform found)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);

			if (child.name == name)
			{
				found = child;
				return true;
			}

			if (child.FindChildRecursive(name, out found))
			{
				return true;
			}
		}

		found = null;
		return false;
	}

	/// <summary>
	/// The colour of an int packed as alpha, red, green, blue bytes from the highest down.
	/// </summary>
	public static Color FromArgb(this Color color, int argb)
	{
		color.a = ((argb >> 24) & 0xFF) / 255f;
		color.r = ((argb >> 16) & 0xFF) / 255f;
		color.g = ((argb >> 8) & 0xFF) / 255f;
		color.b = (argb & 0xFF) / 255f;
		return color;
	}

	/// <summary>
	/// Packs the colour as FromArgb reads it; an opaque colour gives a negative int.
	/// </summary>
	public static int ToArgb(this Color color)
	{
		return (ToByte(color.a) << 24) | (ToByte(color.r) << 16) | (ToByte(color.g) << 8) | ToByte(color.b);
	}

	/// <summary>
	/// Returns the colour with the alpha replaced; a Color is a value, so the caller's copy is
	/// unchanged.
	/// </summary>
	public static Color SetAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	/// <summary>
	/// Shuffles the list or array in place, every order equally likely.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	private static int ToByte(float channel)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
	}
}
