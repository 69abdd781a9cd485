// Stand-in for UnityEngine's text types (Font, CharacterInfo, TextMesh, GUIText, GUI, TextGenerator and their enums): keep settings; render nothing (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance;
    }

    public sealed class Font : Object
    {
        private readonly List<CharacterInfo> glyphs = new List<CharacterInfo>();

        public static event Action<Font> textureRebuilt;

        public Font()
        {
            fontNames = new string[0];
        }

        public Material material { get; set; }
        public string[] fontNames { get; private set; }
        public int fontSize { get; private set; }

        public CharacterInfo[] characterInfo
        {
            get { return glyphs.ToArray(); }
        }

        // Adds the missing characters at that size and style; the font texture "rebuilds" when any was missing.
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            bool added = false;
            foreach (char c in characters ?? "")
            {
                CharacterInfo info;
                if (!GetCharacterInfo(c, out info, size, style))
                {
                    info.index = c;
                    info.size = size;
                    info.style = style;
                    // No glyph outlines exist: every character advances half the font size (at least one pixel).
                    info.advance = Math.Max(1, size / 2);
                    glyphs.Add(info);
                    added = true;
                }
            }
            if (added && textureRebuilt != null)
            {
                textureRebuilt(this);
            }
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            foreach (CharacterInfo g in glyphs)
            {
                if (g.index == ch && g.size == size && g.style == style)
                {
                    info = g;
                    return true;
                }
            }
            info = new CharacterInfo();
            return false;
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        private Color tint = Color.white;

        public TextMesh()
        {
            text = "";
            fontSize = 0;
            characterSize = 1f;
        }

        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }

        public Color color
        {
            get { return tint; }
            set { tint = value; }
        }
    }

    public class GUIText : Behaviour
    {
        public GUIText()
        {
            text = "";
        }

        public string text { get; set; }
        public int fontSize { get; set; }
    }

    public class GUI
    {
        public static void Label(Rect position, string text)
        {
        }
    }

    public sealed class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }
    }
}
