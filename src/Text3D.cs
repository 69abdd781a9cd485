/*
 * Lays out a string as a row of 3D objects, one cloned prefab per character, each inside a holder
 * object parented under this transform. Each property setter compares with the stored value and
 * calls Refresh only on a change; OnEnable runs Init, which measures every glyph and then calls
 * Refresh. Refresh destroys the previous holders and takes the text from GameStrings when a key is
 * set. It then walks the characters left to right with a running width, and afterwards optionally
 * bends the row along curves and shifts it for alignment.
 */
using UnityEngine;
using System.Collections.Generic;  //require to access List class. Arrays can be used too. I perefer using List class. It's easier to cretae your classes anywhere.

/// <summary>
/// One entry of the glyph table: a character, the prefab drawn for it, and the holders created for
/// it during the current layout.
/// </summary>
[System.Serializable]
public class Text3DGlyph
{
    /// <summary>
    /// Only the first character of this string is compared during layout, so it must not be empty
    /// for any entry that layout can reach.
    /// </summary>
    public string character;
    public GameObject obj;
    public Vector3 dimensionOffset;

    /// <summary>
    /// Counts how many holders of this glyph the current layout has placed; Reset sets it back to 0
    /// and GetTextWidth multiplies by it.
    /// </summary>
    [HideInInspector]
    public int instanceIndex = 0;
    [HideInInspector]
    public Vector3 dimensions;
    [HideInInspector]
    public List<GameObject> instances = new List<GameObject>();

    /// <summary>
    /// Caches the glyph's size from its renderer's world-space bounds plus the offset; this must
    /// run before layout, since Refresh reads dimensions.x and dimensions.y for spacing and for
    /// lifting capitals.
    /// </summary>
    public void Init()
    {
        this.dimensions = this.obj.GetComponent<Renderer>().bounds.size + this.dimensionOffset;
    }
}

public class Text3D : MonoBehaviour
{

    [Tooltip("Overrides to glyphs")]
    public Text3DGlyph[] glyphs;
    /// <summary>
    /// When set, every Refresh replaces the text with the GameStrings entry for this key,
    /// overriding anything assigned through the text property.
    /// </summary>
    public string stringVariable;

    [SerializeField]
    public TextAlignment m_alignment = TextAlignment.Left;

    public RuntimeAnimatorController characterAnimatorController;
    public string animToPlay;
    public bool animatorStartRandom = false;
    /// <summary>
    /// With animatorStartRandom, the lower bound of the random start time; otherwise multiplied by
    /// the character's index to stagger starts.
    /// </summary>
    public float animatorStartOffset = 0;
    public Vector3 characterRotate;
    [SerializeField]
    protected string m_Text = string.Empty;
    [SerializeField]
    protected float m_letterSpacing = 0.01f;
    [SerializeField]
    protected float m_whiteSpaceWidth = 0.05f;
    [SerializeField]
    public bool m_allCaps = true;
    /// <summary>
    /// Scale given to characters equal to their uppercase form (capitals, digits, symbols); a value
    /// of 1 turns the scaling off.
    /// </summary>
    [SerializeField]
    public float m_capsScale = 1.5f;
    /// <summary>
    /// With glyph pivots at their centers, lifts scaled capitals so their bottom edge lines up with
    /// unscaled glyphs.
    /// </summary>
    [SerializeField]
    public bool m_pivotCentered = true;

    /// <summary>
    /// Enables DeformText, which offsets each glyph by yCurve and zCurve sampled at its relative
    /// position along the row.
    /// </summary>
    public bool applyDeformation = false;
    public bool yBank = false;
    public bool zBank = false;
    public AnimationCurve yCurve = AnimationCurve.Linear(0, 0, 1, 0);
    public AnimationCurve zCurve = AnimationCurve.Linear(0, 0, 1, 0);

    /// <summary>
    /// Holder transforms of placed glyphs in left-to-right order; spaces and unmatched characters
    /// add no entry. AlignText and DeformText move these.
    /// </summary>
    private List<Transform> textGlyphs = new List<Transform>();
    public string text
    {
        get
        {
            return this.m_Text;
        }
        set
        {
            // Null and empty are treated alike and stored as string.Empty; nothing is rebuilt if
            // the text was already empty.
            if (string.IsNullOrEmpty(value))
            {
                if (string.IsNullOrEmpty(this.m_Text))
                {
                    return;
                }

                this.m_Text = string.Empty;
                this.Refresh();
            }
            else if (this.m_Text != value)
            {
                this.m_Text = value;
                this.Refresh();
            }
        }
    }


    public TextAlignment alignment
    {
        get
        {
            return this.m_alignment;
        }
        set
        {
            if (this.m_alignment != value)
            {
                this.m_alignment = value;
                this.Refresh();
            }
        }
    }

    public float letterSpacing
    {
        get
        {
            return this.m_letterSpacing;
        }
        set
        {
            if (this.m_letterSpacing != value)
            {
                this.m_letterSpacing = value;
                this.Refresh();
            }
        }
    }

    public bool allCaps
    {
        get
        {
            return this.m_allCaps;
        }
        set
        {
            if (this.m_allCaps != value)
            {
                this.m_allCaps = value;
                this.Refresh();
            }
        }
    }

    public float capsScale
    {
        get
        {
            return this.m_capsScale;
        }
        set
        {
            if (this.m_capsScale != value)
            {
                this.m_capsScale = value;
                this.Refresh();
            }
        }
    }

    public float whiteSpaceWidth
    {
        get
        {
            return this.m_whiteSpaceWidth;
        }
        set
        {
            if (this.m_whiteSpaceWidth != value)
            {
                this.m_whiteSpaceWidth = value;
                this.Refresh();
            }
        }
    }

    public bool pivotCentered
    {
        get
        {
            return this.m_pivotCentered;
        }
        set
        {
            if (this.m_pivotCentered != value)
            {
                this.m_pivotCentered = value;
                this.Refresh();
            }
        }
    }

    void OnEnable()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Enabled Text3D");
        }
        this.Init();
    }

    public void Init()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Initing Text3D");
        }

        // Without a glyph table nothing is measured or laid out.
        if (this.glyphs != null)
        {
            for (int i = 0; i < this.glyphs.Length; i++)
            {
                this.glyphs[i].Init();
            }
            this.Refresh();
        }
    }

    public void Refresh()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Refreshing Text3D");
        }
        this.Reset();

        float stringWidth = 0;
        bool foundMatch = false;


        GameObject textParent = this.gameObject;
        if (!string.IsNullOrEmpty(this.stringVariable))
        {
            this.m_Text = GameStrings.Get(this.stringVariable);
        }
        if (string.IsNullOrEmpty(this.m_Text))
        {
            return;
        }

        string adjustedText = null;

        if (this.m_allCaps)
        {
            adjustedText = this.text.ToUpper();
        }
        else
        {
            adjustedText = this.text;
        }

        for (int i = 0; i < adjustedText.Length; i++)
        {
            foundMatch = false;
            float glyphWidth = 0;
            Vector3 localCharacterPosition = Vector3.zero;
            // A space only advances the running width; it creates no object and adds no letter
            // spacing.
            if (adjustedText[i] == ' ')
            {
                stringWidth += this.m_whiteSpaceWidth;
            }
            else
            {
                for (int j = 0; j < this.glyphs.Length; j++)
                {
                    if (adjustedText[i] == this.glyphs[j].character[0])
                    {
                        Transform parentTransform;
                        Transform childTransform;
                        GameObject childGo;
                        // Builds a holder named after the glyph and its occurrence number, with a
                        // fresh clone of the prefab as its child; position, scale and rotation
                        // below are set on the holder.
                        if (this.glyphs[j].instances.Count - 1 <= this.glyphs[j].instanceIndex)
                        {
                            GameObject tempGo = new GameObject("glyph_" + this.glyphs[j].character + "_" + this.glyphs[j].instanceIndex.ToString());

                            childGo = (GameObject)Instantiate(this.glyphs[j].obj);
                            childGo.layer = textParent.layer;
                            parentTransform = tempGo.transform;
                            childTransform = childGo.transform;
                            childTransform.SetParent(parentTransform, false);
                            childTransform.localPosition = localCharacterPosition;
                            this.glyphs[j].instances.Add(tempGo);
                            // Passing false keeps the holder's local values, so it sits relative
                            // to this transform instead of keeping its world pose.
                            parentTransform.SetParent(this.transform, false);
                            parentTransform.localPosition = localCharacterPosition;

                        }
                        else
                        {
                            parentTransform = this.glyphs[j].instances[this.glyphs[j].instanceIndex].transform;
                            childGo = parentTransform.GetChild(0).gameObject;
                        }

                        glyphWidth = this.glyphs[j].dimensions.x;
                        if (this.m_capsScale != 1f)
                        {
                            // Worked example with capsScale 1.5 and a glyph 0.2 wide and 0.4 tall:
                            // width becomes 0.2 + 0.2 × 0.5 = 0.3 and, when pivotCentered, y
                            // becomes (0.6 − 0.4) / 2 = 0.1.
                            if ((m_allCaps && text[i] == adjustedText[i]) || char.ToUpper(text[i]) == text[i])
                            {
                                parentTransform.localScale = Vector3.one * m_capsScale;
                                if (this.m_pivotCentered)
                                {
                                    localCharacterPosition.y = ((this.glyphs[j].dimensions.y * this.m_capsScale) - this.glyphs[j].dimensions.y) / 2;
                                }
                                glyphWidth += glyphWidth * (this.m_capsScale - 1);
                            }

                        }

                        // The holder is placed at its center, running width plus half the glyph
                        // width. With spacing 0.01 and two unscaled 0.2-wide glyphs: first at x
                        // 0.1, running width then 0.21, second at x 0.31, total 0.41.
                        parentTransform.localPosition = new Vector3(stringWidth + (glyphWidth * 0.5f), localCharacterPosition.y, 0);
                        parentTransform.Rotate(characterRotate);
                        this.glyphs[j].instances[this.glyphs[j].instanceIndex].SetActive(true);


                        if (this.characterAnimatorController != null)
                        {
                            Animator anim = childGo.AddComponent<Animator>();
                            anim.runtimeAnimatorController = this.characterAnimatorController;
                            float randomOffset = 0;
                            if (this.animatorStartRandom)
                            {
                                // Random start between animatorStartOffset and the length of the
                                // first layer's current state, used as a normalized time.
                                randomOffset = Random.Range(this.animatorStartOffset, anim.GetCurrentAnimatorStateInfo(0).length);
                            }
                            else
                            {
                                // Staggered start: with offset 0.1 the character at index 3 starts
                                // at 0.3; the index also counts spaces and unmatched characters.
                                randomOffset = this.animatorStartOffset * i;
                            }

                            if (!string.IsNullOrEmpty(this.animToPlay))
                            {
                                anim.Play(this.animToPlay, 0, randomOffset);
                            }
                            else
                            {

                                // Without a named state, restarts the controller's current state
                                // on the first layer at the chosen offset.
                                anim.Play(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, randomOffset);
                            }
                        }

                        this.glyphs[j].instanceIndex++;

                        stringWidth += glyphWidth;

                        //Add space between characters
                        if (i != (adjustedText.Length - 1))
                        {
                            stringWidth += this.m_letterSpacing;
                        }
                        this.textGlyphs.Add(parentTransform);
                        foundMatch = true;
                        break;

                    }
                }

                if (!foundMatch && Debug.isDebugBuild)
                {
                    Debug.LogWarning("Letter " + adjustedText[i] + " is not in the glyphs.");
                }

            }
        }

        // Deformation runs before alignment because it maps each x from 0..stringWidth onto the
        // curves; after a right or center shift those x values would fall below 0.
        if (this.applyDeformation)
        {
            this.DeformText(stringWidth);
        }

        this.AlignText(stringWidth);




    }



    /// <summary>
    /// Hides and destroys every holder and empties the lists, so the next layout starts again at index 0.
    /// </summary>
    private void Reset()
    {
        for (int j = 0; j < this.glyphs.Length; j++)
        {
            for (int i = this.glyphs[j].instances.Count - 1; i >= 0; i--)
            {
                if (this.glyphs[j].instances[i] != null)
                {

                    // Deactivated first because Destroy only takes effect at the end of the frame,
                    // so the old glyphs would otherwise still render alongside the new ones.
                    this.glyphs[j].instances[i].SetActive(false);
                    Destroy(this.glyphs[j].instances[i]);

                }
            }
            this.glyphs[j].instances.Clear();
            this.glyphs[j].instanceIndex = 0;

            this.textGlyphs.Clear();
        }
    }

    /// <summary>
    /// Stores the alignment but shifts by a width of 0, so positions stay as they are until the
    /// next Refresh applies it with the real width.
    /// </summary>
    public void AlignText(TextAlignment align)
    {
        this.m_alignment = align;
        this.AlignText(0f);
    }
    /// <summary>
    /// Left alignment leaves glyphs where Refresh put them, starting at x 0. Right shifts all by
    /// the full width so the row ends at 0; center shifts by half. Example: width 0.41 centered
    /// moves x 0.1 to −0.105.
    /// </summary>
    public void AlignText(float width = 0)
    {
        if (Debug.isDebugBuild)
        {

            Debug.Log("width: " + width.ToString());
        }
        int count = this.textGlyphs.Count;
        if (TextAlignment.Right == this.m_alignment)
        {
            for (int i = 0; i < count; i++)
            {
                Vector3 glyphPosition = this.textGlyphs[i].localPosition;
                glyphPosition.x -= width;
                this.textGlyphs[i].localPosition = glyphPosition;
            }



        }
        else if (TextAlignment.Center == this.m_alignment)
        {
            float halfWidth = width * 0.5f;



            for (int i = 0; i < count; i++)
            {
                Vector3 glyphPosition = this.textGlyphs[i].localPosition;
                glyphPosition.x -= halfWidth;
                this.textGlyphs[i].localPosition = glyphPosition;
            }


        }
    }

    private void DeformText(float stringWidth)
    {
        // A zero width would divide by zero below, so nothing is deformed.
        if (stringWidth <= 0)
        {
            return;
        }
        int count = this.textGlyphs.Count;


        Vector3 n, p1, p2;
        float delta = 0.01f;

        for (int i = 0; i < count; i++)
        {
            Vector3 glyphPosition = this.textGlyphs[i].localPosition;
            // Maps the glyph center to 0..1 along the row: x 0.31 in a 0.41 row samples the curves
            // at about 0.756.
            float time = glyphPosition.x / stringWidth;
            glyphPosition.y += this.yCurve.Evaluate(time);
            glyphPosition.z += this.zCurve.Evaluate(time);

            this.textGlyphs[i].localPosition = glyphPosition;


            if (this.yBank || this.zBank)
            {
                p1 = new Vector3();
                p2 = new Vector3();



                p1.x = Mathf.Clamp01(time - delta);
                p2.x = Mathf.Clamp01(time + delta);

                if (this.yBank)
                {
                    p1.y = this.yCurve.Evaluate(p1.x);
                    p2.y = this.yCurve.Evaluate(p2.x);
                }

                if (this.zBank)
                {
                    p1.z = this.yCurve.Evaluate(p1.z);
                    p2.z = this.yCurve.Evaluate(p2.z);
                }


                Vector3 tangent = p2 - p1;

                Vector3 temp = new Vector3(-tangent.z, 0, tangent.x);

                n = Vector3.Cross(tangent, temp);
                if (n.y < 0)
                {
                    n *= -1;
                }


            }


        }

    }

    /// <summary>
    /// Estimates the row width from glyph use counts: each matched glyph's unscaled width times its
    /// uses, plus one letter spacing between each pair. Example: a 0.2 glyph used twice and a 0.3
    /// glyph once give 0.4 + 0.3 + 2 × 0.01 = 0.72.
    /// </summary>
    public float GetTextWidth()
    {
        float width = 0;
        int charactersInString = 0;
        for (int j = 0; j < this.glyphs.Length; j++)
        {
            width += this.glyphs[j].dimensions.x * this.glyphs[j].instanceIndex;
            charactersInString += this.glyphs[j].instanceIndex;

        }
        width += this.m_letterSpacing * (charactersInString - 1);

        return width;
    }

    /// <summary>
    /// Finds which glyph entry owns the holder at charIndex in textGlyphs and returns its width,
    /// scaled by capsScale when the character at the same index of text equals its uppercase form;
    /// returns 0 when no holder matches.
    /// </summary>
    private float GetCharacterWidth(int charIndex)
    {
        float width = 0;

        for (int j = 0; j < this.glyphs.Length; j++)
        {
            for (int i = 0; i < this.glyphs[j].instanceIndex; i++)
            {
                if (this.glyphs[j].instances[i].transform == this.textGlyphs[charIndex])
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("first glyph width: " + this.glyphs[j].dimensions.x);
                    }
                    width = this.glyphs[j].dimensions.x;
                    if (this.m_capsScale != 1f && char.ToUpper(text[charIndex]) == text[charIndex])
                    {
                        width *= this.m_capsScale;
                    }
                    break;
                }
            }
        }

        return width;

    }

}
