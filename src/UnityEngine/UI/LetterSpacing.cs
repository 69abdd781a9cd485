/*
 * A mesh effect that shifts each character of a Text sideways to widen or narrow letter spacing.
 * It assumes the triangle stream holds six vertices per character (two triangles each), including
 * one slot for every line break. The shift grows with the character's index within its line and is
 * offset by the alignment, so centered and right-aligned lines stay anchored.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/Letter Spacing", 14)]
	public class LetterSpacing : BaseMeshEffect
	{
		[SerializeField] private float m_spacing = 0f;
		
		protected LetterSpacing()
		{}
		
		public float spacing { get { return m_spacing; }
			set 
			{
				// Skipping equal values avoids needless rebuilds; otherwise SetVerticesDirty makes
				// the graphic rebuild its mesh through ModifyMesh.
				if (m_spacing == value)
				{
					return;
				}
				m_spacing = value;

				if (graphic != null)
				{
					graphic.SetVerticesDirty();
				}
			}
		}
		
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
			{
				return;
			}

			var verts = new List<UIVertex>();
			
			vh.GetUIVertexStream(verts);
			
			ModifyVertices(verts);
			
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
		
		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			
			var text = GetComponent<Text>();
			
			if (text == null)
			{
				Debug.LogWarning("LetterSpacing: Missing Text component");
				return;
			}
			
			string[] lines = text.text.Split('\n');
			Vector3 letterOffset;
			// Spacing is a percentage of the font size: spacing 10 at fontSize 40 gives 4 units
			// for each character step.
			float spacingOffset = spacing * text.fontSize / 100f;
			float alignmentFactor = 0f;
			int characterCount = 0;

			switch (text.alignment) 
			{
			case TextAnchor.UpperLeft:
			case TextAnchor.MiddleLeft:
			case TextAnchor.LowerLeft:
				alignmentFactor = 0f;
				break;
			
			case TextAnchor.UpperCenter:
			case TextAnchor.MiddleCenter:
			case TextAnchor.LowerCenter:
				alignmentFactor = 0.5f;
				break;

			case TextAnchor.UpperRight:
			case TextAnchor.MiddleRight:
			case TextAnchor.LowerRight:
				alignmentFactor = 1f;
				break;
			}

			for (var l = 0; l < lines.Length; l++) 
			{
				var line = lines[l];
				// Centered example: "abc" with a step of 4 gives lineOffset (3-1)*4*0.5 = 4, so
				// the characters move by -4, 0 and +4.
				var lineOffset = (line.Length - 1) * spacingOffset * alignmentFactor;

				for (var c = 0; c < line.Length; c++)
				{
					int startIndex = characterCount * 6;
					int i2 = (characterCount * 6) + 1;
					int i3 = (characterCount * 6) + 2;
					int i4 = (characterCount * 6) + 3;
					int i5 = (characterCount * 6) + 4;
					int i6 = (characterCount * 6) + 5;

					// Stops when the stream has fewer vertices than the characters counted,
					// leaving the rest unshifted.
					if (i6 > verts.Count - 1) 
					{
						return;
					}
					// 1st Tri
					UIVertex tri1v1 = verts[startIndex];
					UIVertex tri1v2 = verts[i2];
					UIVertex tri1v3 = verts[i3];

					// 2nd Tri
					UIVertex tri2v1 = verts[i4];
					UIVertex tri2v2 = verts[i5];
					UIVertex tri2v3 = verts[i6];

					// Letter Offset
					letterOffset = Vector3.right * ((spacingOffset * c) - lineOffset);

					// Offset verts
					tri1v1.position += letterOffset;
					tri1v2.position += letterOffset;
					tri1v3.position += letterOffset;

					tri2v1.position += letterOffset;
					tri2v2.position += letterOffset;
					tri2v3.position += letterOffset;

					verts[startIndex] = tri1v1;
					verts[i2] = tri1v2;
					verts[i3] = tri1v3;
					verts[i4] = tri2v1;
					verts[i5] = tri2v2;
					verts[i6] = tri2v3;

					characterCount++;
				}
				// Skips one six-vertex slot for the newline that ended this line.
				characterCount++;
			}
		}
	}
}
