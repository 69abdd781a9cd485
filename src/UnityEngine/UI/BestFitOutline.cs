/*
 * Draws a four-way outline around UI Text whose offset shrinks with the font size that best fit
 * chose. ModifyMesh reads the vertex stream, adds four diagonal shadow copies with scaled offsets,
 * and rebuilds the mesh from the result; Init caches the Text component on the first call.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/BestFit Outline", 15)]
	/// <summary>
	/// Adds an outline to a Text, when using 'best fit' feature
	/// </summary>
	public class BestFitOutline : Shadow
	{
		private bool inited;
		private Text foundtext;
		private List<UIVertex> verts = new List<UIVertex>();

		protected BestFitOutline()
		{}

		public override void ModifyMesh(VertexHelper vertexHelper)
		{
			if (!IsActive())
				return;

			Init ();

			float bestFitRatio = 1f;
			if (foundtext && foundtext.resizeTextForBestFit)
				bestFitRatio = (float)foundtext.cachedTextGenerator.fontSizeUsedForBestFit / (float)(foundtext.resizeTextMaxSize - 1);

			verts.Clear();
			vertexHelper.GetUIVertexStream(verts);

			int start = 0;
			int end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x*bestFitRatio, effectDistance.y*bestFitRatio);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, effectDistance.x*bestFitRatio, -effectDistance.y*bestFitRatio);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x*bestFitRatio, effectDistance.y*bestFitRatio);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -effectDistance.x*bestFitRatio, -effectDistance.y*bestFitRatio);

			vertexHelper.Clear();
			vertexHelper.AddUIVertexTriangleStream(verts);
		}

		private void Init()
		{
			if (inited)
				return;

			foundtext = GetComponent<Text> ();

			inited=true;
		}
	}
}
