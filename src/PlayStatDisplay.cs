/*
 * Animates a UI number counting from a start value to a target, either a named play stat read from
 * GameState or a value passed in. The stat overload converts whichever stored type the stat has
 * into an int and calls the three-argument overload, which picks a duration and starts the CountUp
 * coroutine; CountUp plays a sound, updates the text each frame, then fires OnEnd and sets isDone.
 */
using UnityEngine;
using System.Collections;
using System;
using PreviewLabs;
using UnityEngine.UI;

public class PlayStatDisplay : MonoBehaviour 
{
	public       Text    text;
	public       string  stat;
	public       bool    isDone;
	public       int     startVal;
	public       float   inSecondsPerThousand;
	private      int     endVal;
	private      int     currentValue;

	public Action OnEnd;

	void Awake()
	{
		if (text == null) 
		{
			text = GetComponent<Text>();
		}
	}

	public void SetValue(float time = 0f, int startValue = 0)
	{
		Type statType = Singlet<GameState>.Instance.playStats.GetStatType(stat);

		if (Debug.isDebugBuild) 
		{
			Debug.Log("stat: " + stat + " statType: " + statType.ToString());
		}

		// If the stat's type matches none of the branches, the target stays at the current
		// startVal field.
		int statValue = startVal;

		if (statType == (typeof(float)))
		{
			// Float stats are floored, so 12.9 shows as 12.
			statValue = (int)(Mathf.Floor(Singlet<GameState>.Instance.playStats.GetStat<float>(stat)));
		}
		else if (statType == typeof(ushort))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<ushort>(stat);
		}
		else if (statType == typeof(byte))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<byte>(stat);
		}
		else if (statType == (typeof(int)))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<int>(stat);
		}
		else if (statType == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat))
		{
			statValue = (int)(Mathf.Floor(Singlet<GameState>.Instance.playStats.GetStat<CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat>(stat).GetDecrypted()));
		}
		else if (statType == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredShort))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<CodeStage.AntiCheat.ObscuredTypes.ObscuredShort>(stat).GetDecrypted();
		}
		else if (statType == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredUShort))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<CodeStage.AntiCheat.ObscuredTypes.ObscuredUShort>(stat).GetDecrypted();
		}
		else if (statType == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredByte))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<CodeStage.AntiCheat.ObscuredTypes.ObscuredByte>(stat).GetDecrypted();
		}
		else if (statType == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt))
		{
			statValue = (int)Singlet<GameState>.Instance.playStats.GetStat<CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt>(stat).GetDecrypted();
		}
		else if (statType == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt))
		{
			statValue = Singlet<GameState>.Instance.playStats.GetStat<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>(stat).GetDecrypted();
		}

		if (Debug.isDebugBuild) 
		{
			Debug.Log("endVal: " + endVal.ToString());
		}

		SetValue(time, startValue, statValue);
	}

	public void SetValue(float time, int startValue, int endValue)
	{
		isDone = false;
		startVal = startValue;
		endVal = endValue;

		// Spans under 1000 scale the duration linearly, clamped to at least 0.1 s: with time 2, a
		// span of 250 takes 0.5 s, a span of 20 takes 0.1 s, and 5000 takes the full 2 s.
		float powFactor = Mathf.Abs(endVal - startVal);

		if (powFactor < 1000f) 
		{
			inSecondsPerThousand = Mathf.Clamp((time / 1000f ) * powFactor, 0.1f, time);
		}
		else 
		{
			inSecondsPerThousand = time;
		}

		StartCoroutine(CountUp());
	}

	IEnumerator CountUp()
	{
		DarkTonic.MasterAudio.PlaySoundResult theSound = DarkTonic.MasterAudio.MasterAudio.PlaySound("scorePop");

		// A zero duration skips the animation and shows the end value directly.
		if (inSecondsPerThousand > 0f) 
		{
			float time = 0f;
			int difference = endVal - startVal;
			
			// Progress runs 0..1 at deltaTime/duration per frame; currentValue is a field kept
			// between runs, so the loop exits at once if it already reached endVal.
			while (time < 1f && currentValue < endVal)
			{			
				// CeilToInt rounds up: start 0, end 100 and progress 0.015 show 2.
				currentValue = startVal + Mathf.CeilToInt(difference * time);
				
				text.text = currentValue.ToString();
				
				time += Time.deltaTime/inSecondsPerThousand;

				yield return null;
			}
		}

		text.text = endVal.ToString();

		theSound.ActingVariation.Stop();

		if (OnEnd != null) 
		{
			OnEnd();
		}

		isDone = true;
	}

	public void StopSetValue()
	{
		startVal = endVal;
		isDone = true;
	}

}
