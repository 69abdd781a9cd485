/*
 * Shows the score in a UI Text, reusing one fixed 16-character StringBuilder whose digits are
 * rewritten in place each frame instead of building a new string. Awake fills the builder with
 * spaces and looks up its non-public "_str" field through reflection. OnEnable assigns that
 * field's value to the text once, and from then on Update only edits the builder and switches the
 * text color through UpdateUIText. During play the shown value is the stored game score plus the
 * current play score, otherwise the game score alone. Refresh is a separate path that sets the
 * text from a new string and shares oldScore with the builder path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Reflection;

public class ScoreDisplay : MonoBehaviour
{

    public Text uiTextObject;

    int oldScore = 0;
    GameState gameState;
    /// <summary>
    /// The builder's capacity and maximum capacity are both this value, and scores are padded with
    /// spaces up to 16 characters.
    /// </summary>
    readonly int percision = 16;

    StringBuilder sb;
    FieldInfo sbField;
    bool toggle = false;
    Color origColor;
    Color altColor;

    // Use this for initialization
    void Awake()
    {
        if (uiTextObject == null)
        {
            uiTextObject = GetComponent<Text>();
        }
        if (uiTextObject == null)
        {
            enabled = false;
        }

        gameState = GameState.Instance;

        sb = new StringBuilder(percision, percision);
        sbField = typeof(StringBuilder).GetField("_str", BindingFlags.Instance | BindingFlags.NonPublic);
        for (int i = 0; i < percision; i++)
        {
            sb.Append(' ');
        }
    }

    void OnEnable()
    {
        uiTextObject.text = sbField.GetValue(sb) as string;
    }

    void Start()
    {
        origColor = uiTextObject.color;
        altColor = origColor;
        altColor.r -= .001f;
    }

    void Update()
    {
        RefreshStringBuilder();
    }

    public void Refresh()
    {
        gameState = GameState.Instance;
        if (gameState.gameStarted)
        {
            if (oldScore != (int)gameState.playStats.score)
            {
                uiTextObject.text = "" + ((int)gameState.gameStats.score + (int)gameState.playStats.score);
                oldScore = (int)gameState.playStats.score;
            }
        }
        else
        {
            if (oldScore != (int)gameState.gameStats.score)
            {
                uiTextObject.text = "" + gameState.gameStats.score;
                oldScore = (int)gameState.gameStats.score;
            }
        }
    }


    public void RefreshStringBuilder()
    {
        if (gameState.gameStarted)
        {
            int newScore = (int)gameState.playStats.score;
            // A change is detected on the play score alone, and oldScore keeps that value rather
            // than the summed total that is shown.
            if (oldScore != newScore)
            {
                newScore += (int)gameState.gameStats.score;

                // If GetIntLength returns 3 for 345, numLength is 2 and the loop writes '5' at
                // index 2, '4' at 1 and '3' at 0.
                int numLength = Utils.GetIntLength(newScore) - 1;
                for (int i = 0; i <= numLength; i++)
                {
                    // The digit positions are overwritten and the rest are cleared below, so no
                    // leftover characters from a longer earlier score stay past the new ones.
                    sb[numLength - i] = Utils.numberChars[newScore % 10];
                    newScore /= 10;
                }
                for (int i = numLength + 1; i < percision; i++)
                {
                    sb[i] = ' ';
                }
                oldScore = (int)gameState.playStats.score;
                UpdateUIText();
            }
        }
        else
        {
            int newScore = (int)gameState.gameStats.score;
            if (oldScore != newScore)
            {
                int numLength = Utils.GetIntLength(newScore) - 1;

                for (int i = 0; i <= numLength; i++)
                {
                    sb[numLength - i] = Utils.numberChars[newScore % 10];
                    newScore /= 10;
                }
                for (int i = numLength + 1; i < percision; i++)
                {
                    sb[i] = ' ';
                }
                oldScore = (int)gameState.gameStats.score;
                UpdateUIText();
            }
        }
    }

    /// <summary>
    /// Alternates between the original color and one with red lowered by 0.001, so every rewrite of
    /// the builder also changes the text's color.
    /// </summary>
    public void UpdateUIText()
    {
        if (toggle)
        {
            uiTextObject.color = altColor;
        }
        else
        {
            uiTextObject.color = origColor;
        }
        toggle = !toggle;
    }
}
