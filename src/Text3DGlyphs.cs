/*
 * Holds a glyph table as a shared asset: Instance loads the resource named Text3DGlyphs on first
 * use and caches it, and Init measures every glyph's size.
 */
using UnityEngine;

public class Text3DGlyphs : ScriptableObject
{

    public Text3DGlyph[] glyphs;

    private static Text3DGlyphs instance;

    public static Text3DGlyphs Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            instance = (Text3DGlyphs)Resources.Load("Text3DGlyphs", typeof(Text3DGlyphs));
            if (instance == null)
            {
                // Falls back to an empty new asset so Instance never returns null.
                instance = CreateInstance<Text3DGlyphs>();
            }
            return instance;
        }
    }
    public void Init()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Initing Text3D");
        }

        if (this.glyphs != null)
        {
            for (int i = 0; i < this.glyphs.Length; i++)
            {
                this.glyphs[i].Init();
            }
        }
    }
}
