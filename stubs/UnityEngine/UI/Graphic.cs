// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Text, Image, RawImage: keep their state and draw nothing (not Unity's code).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;

        private Color m_Color = Color.white;
        private Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // With none set, every graphic shares one default material, as in Unity.
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material();
                    defaultMaterial.name = "Default UI Material";
                }
                return defaultMaterial;
            }
            set
            {
                m_Material = value;
                PassMaterialToRenderer();
            }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            PassMaterialToRenderer();
        }

        // The CanvasRenderer holds the material the graphic renders with, as after a rebuild in Unity.
        private void PassMaterialToRenderer()
        {
            CanvasRenderer canvasRenderer = (object)gameObject == null ? null : GetComponent<CanvasRenderer>();
            if (canvasRenderer != null)
            {
                canvasRenderer.SetMaterial(material, null);
            }
        }

        // Nothing is drawn, so there is no mesh to rebuild.
        public virtual void SetVerticesDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;
        private Font m_Font;
        private int m_FontSize = 14;
        private FontStyle m_FontStyle = FontStyle.Normal;
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        private bool m_BestFit;
        private int m_MaxSize = 40;
        private TextGenerator m_TextCache;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        // No glyph is measured, so the text always fits: best fit settles on the largest size allowed.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_TextCache == null)
                {
                    m_TextCache = new TextGenerator();
                }
                m_TextCache.fontSizeUsedForBestFit = m_BestFit ? m_MaxSize : m_FontSize;
                return m_TextCache;
            }
        }

        // The font's glyph texture changed; the text would be rebuilt, and nothing is drawn here.
        public void FontTextureChanged()
        {
            SetVerticesDirty();
        }
    }

    public class Image : MaskableGraphic
    {
        private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
