/*
 * Stays alive across scene loads, and each time any font's texture is rebuilt, it records a
 * one-line description of each distinct font, style and size combination in fontInfo. Awake
 * subscribes to the static Font.textureRebuilt event. The handler builds each line in a reused
 * StringBuilder and appends it only if that exact string is not already listed.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class FontReporter : MonoBehaviour {
    public List<string> fontInfo = new List<string>();	

	void Awake () {
        DontDestroyOnLoad(gameObject);

        Font.textureRebuilt += HandleTextureRebuilt;
	}

    void HandleTextureRebuilt(Font obj)
    {
        int size = 0;
        // Starting at size 0 and BoldAndItalic means the first character is recorded unless it has
        // exactly that size and style.
        FontStyle style = FontStyle.BoldAndItalic;
        StringBuilder sb = new StringBuilder();

        if (Debug.isDebugBuild)
        {
            Debug.Log("FONT " + obj.name + " REBUILT");
        }

        if (obj.characterInfo.Length > 0)
        {
            for (int i = 0; i < obj.characterInfo.Length; i++)
            {
                // Compares only with the previous character, so runs of one size collapse, but a
                // size seen again later is rebuilt and then rejected by the Contains check.
                if (size != obj.characterInfo[i].size || style != obj.characterInfo[i].style)
                {
                    size = obj.characterInfo[i].size;
                    style = obj.characterInfo[i].style;
                    sb.Length = 0;
                    sb.Append("font:");

                    for (int j = 0; j < obj.fontNames.Length; j++)
                    {
                        sb.Append(" ");
                        sb.Append(obj.fontNames[j]);
                    }

                    sb.Append(" - style: ");
                    sb.Append(obj.characterInfo[i].style.ToString());
                    sb.Append(" - size: ");
                    sb.Append(size.ToString());

                    // check if the font object is already recorded                    
                    if (!fontInfo.Contains(sb.ToString()))
                    {
                        fontInfo.Add(sb.ToString());
                    }
                }
            }
        }
        else
        {
            // With no character info, the line uses the font's own name and fontSize and gives no
            // style.
            size = obj.fontSize;
            sb.Length = 0;
            sb.Append("font:");
            sb.Append(" ");
            sb.Append(obj.name);
            sb.Append(" - size: ");
            sb.Append(size.ToString());

            // check if the font object is already recorded                    
            if (!fontInfo.Contains(sb.ToString()))
            {
                fontInfo.Add(sb.ToString());
            }
        }
    }
}
