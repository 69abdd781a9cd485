/*
 * Tracks one objective as a set of play-stat targets and shows its progress as an icon threshold,
 * an optional slider and an optional completed-over-total label. Init resolves each stat name by
 * reflection against GameState's playStats and resets the icons, and Refresh and UpdateMeter then
 * compare live values with each target through GameState. While auto-update is on, UpdateMeter
 * reruns every updateInterval seconds until the objective completes or fails. Each OnStartRunning
 * notification calls Init again with auto-update on.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One target: the playStats member named statName compared with theVal using operand, a code
/// passed as is to GameState. The hidden fields are filled by UIObjectiveMeter.Init.
/// </summary>
[System.Serializable]
public class ObjectiveMeterStat
{
    public string statName = string.Empty;
    public string operand = "EQ";
    public int theVal = 0;
    public bool isComplete = false;

    [HideInInspector]
    public string spriteName;

    [HideInInspector]
    public bool isProperty;

    [HideInInspector]
    public FieldInfo fieldInfo;

    [HideInInspector]
    public PropertyInfo propertyInfo;
}

public class UIObjectiveMeter : MonoBehaviour
{
    public bool showDetails = true;
    public bool updateLabel = false;
    public bool setIconsAtRuntime;
    public bool animateThreshold = true;
    public GameObject emptyIcon;
    public GameObject fullIcon;
    public GameObject completeIcon;
    public GameObject failedIcon;
    public Text label;
    public Slider progressBar;
    public List<ObjectiveMeterStat> objectives = new List<ObjectiveMeterStat>();
    public float updateInterval = 0.1f;
    public bool overlayCompleteIcon = false;
    public bool overlayFailedIcon = false;

    private float timeSinceLastUpdate = 0f;
    public Material material;
    public bool checkInverse = false;
    public bool completed = false;
    private string iconSpriteName;
    private CharacterMotor playerMotor;
    private int totalObjectiveCount;
    private int completedObjectiveCount;
    /// <summary>
    /// Share of the summed targets reached, each stat counted only up to its target; 1 when the
    /// targets sum to 0. Example: 7 of 25 gives 0.28.
    /// </summary>
    private float normalizedVal { get { return totalObjectiveCount > 0 ? (float)completedObjectiveCount / (float)totalObjectiveCount : 1f; } }

    private bool inited;
    private bool autoUpdateOn;
    private int runCount;
    private GameState gameState;

    //Update text vars
    private StringBuilder sb;
    private FieldInfo sbField;
    private bool toggle;
    private Color origColor;
    private Color altColor;


    private void Awake()
    {
        gameState = Singlet<GameState>.Instance;

        Image fullIconImage = fullIcon.GetComponent<Image>();
        if (animateThreshold)
        {
            // A copy of the icon's material lets this meter set _Threshold without changing other
            // objects that share the original.
            material = Instantiate(fullIconImage.material);
            fullIconImage.material = material;
        }

        if (updateLabel && label != null)
        {
            sb = new StringBuilder(1);
            // The label text is read from the builder's private _str field by reflection rather
            // than through ToString. UpdateText alternates the label between origColor and this
            // nearly identical altColor, so the label is marked for redraw each time even when the
            // assigned string may be the same object.
            sbField = typeof(StringBuilder).GetField("_str", BindingFlags.Instance|BindingFlags.NonPublic);
            origColor = label.color;
            altColor = origColor;
            altColor.r -= 0.001f;
        }

        NotificationCenter.DefaultCenter.AddObserver(this, "OnStartRunning");
    }

    private void OnEnable()
    {
        timeSinceLastUpdate = 0;
        if (inited)
            UpdateMeter();
    }

    private void Update()
    {
        // The first check after Init waits until updateInterval has built up; auto-update stays
        // off after UpdateMeter reports completion or failure, until the next Init.
        if (inited && autoUpdateOn)
        {
            if (timeSinceLastUpdate >= updateInterval)
            {
                autoUpdateOn = UpdateMeter();
                timeSinceLastUpdate = 0f;
            }
            else
            {
                timeSinceLastUpdate += Time.deltaTime;
            }
        }
    }

    public void Init(bool autoUpdate = false)
    {
        int count = objectives.Count;
        int totalCount = 0;
        bool hideLabel = false;

		for (int i = 0; i < count; i++) {
			// Fields are tried first, then properties; a name matching neither still sets
			// isProperty, and GetStatValue then reads 0 for it.
			objectives[i].fieldInfo = gameState.playStats.GetType().GetField(objectives[i].statName);
			if (objectives[i].fieldInfo == null) {
				objectives[i].propertyInfo = gameState.playStats.GetType().GetProperty(objectives[i].statName);
				objectives[i].isProperty = true;
			}

			// Without details, a single objective with a zero target or one of these stats hides
			// the label and stops label updates.
			if (!showDetails && (objectives[i].theVal == 0 ||
			                     objectives[i].statName == "distance" || 
			                     objectives[i].statName == "elapsedTime" ||
			                     objectives[i].statName == "levelCompleteWithFlyer" )) {
				hideLabel = true;
			}

			if (setIconsAtRuntime && !string.IsNullOrEmpty(objectives[i].spriteName)) {
				// The last objective with a sprite name decides the icon.
				iconSpriteName = objectives[i].spriteName;
			}

			totalCount += objectives [i].theVal;
		}

		if (label != null)
		{
			if (hideLabel)
			{
				label.gameObject.SetActive(false);
				updateLabel = false;
			}
			else if (updateLabel)
			{
				// Pre-fills a fixed buffer wide enough for two numbers of the total's width plus
				// one separator, e.g. 5 characters if GetIntLength(25) is 2; UpdateLabel later
				// overwrites it in place.
				sb.Length = 0;
				sb.Capacity = Utils.GetIntLength(totalCount) * 2 + 1;
				for (int i = 0; i < sb.Capacity; ++i)
				{
					sb.Append(Utils.numberChars[10]);
				}
			}
		}

		if (setIconsAtRuntime && !string.IsNullOrEmpty(iconSpriteName)) {
			Sprite newSprite = Singlet<ObjectiveIcons>.Instance.Get(iconSpriteName);
			if (newSprite != null) {
				fullIcon.GetComponent<Image>().sprite = newSprite;
				emptyIcon.GetComponent<Image>().sprite = newSprite;
			}
		}
	
		if (animateThreshold) {
			emptyIcon.SetActive(true);
		} else {
			emptyIcon.SetActive(false);
		}

		fullIcon.SetActive(true);
		completeIcon.SetActive(false);
		failedIcon.SetActive(false);

		inited = true;
		autoUpdateOn = autoUpdate;
		timeSinceLastUpdate = 0f;

		Refresh ();

		if (updateLabel && label != null)
		{
			label.text = sbField.GetValue(sb) as string;
		}
	}

	public void Clear() {
		objectives.Clear ();
		inited = false;
	}

	public void Refresh() {
		// checkInverse records whether every objective already passes now, and the loop stops at
		// the first failure. When true, the complete state is shown at once and UpdateMeter will
		// not call ObjectiveComplete again.
		checkInverse = true;
	
		for (int i = 0; i < objectives.Count; ++i) {
			if (!gameState.CompareValues(objectives[i].operand, GetStatValue (objectives [i]), objectives [i].theVal)) {
				checkInverse = false;
				break;
			}
		}
	
		if (checkInverse) {
			ObjectiveComplete ();
		}
		else {
			if (animateThreshold && material != null) {
				material.SetFloat ("_Threshold", 1f);
			}
			if (progressBar != null) progressBar.value = 0f;
		}
		UpdateMeter ();
	}

	//Returns whether it is updatable or not
	public bool UpdateMeter ()
	{
		// 1 means complete and -1 failed; any other status keeps the meter updating.
		int status = GetObjectiveStatus();

		if (animateThreshold) material.SetFloat ("_Threshold", 1f - normalizedVal);
		if (progressBar != null) progressBar.value = normalizedVal;
		if (updateLabel && label != null) UpdateLabel();

		if (status == 1) {
			if (!checkInverse) {
				ObjectiveComplete ();
				return false;
			}
		} else if (status == -1) {
			ObjectiveFailed ();
			return false;
		}

		return true;
	}

	/// <summary>
	/// Writes right to left from the buffer's end: the total's digits, then the character at index
	/// 12 of Utils.numberChars, then the completed count. With total 25, completed 7 and 5 slots,
	/// positions 4 and 3 get 5 and 2, position 2 the separator, position 1 the 7, and position 0
	/// keeps its filler.
	/// </summary>
	private void UpdateLabel()
	{
		int i = 0;
		int j = sb.Capacity - 1;

		int num = totalObjectiveCount;
		int intLength = Utils.GetIntLength(totalObjectiveCount);
		
		for (; i < intLength; ++i)
		{
			sb[j - i] = Utils.numberChars[num % 10];
			num /= 10;
		}
		
		sb[j - i] = Utils.numberChars[12];
		
		i += 1;
		
		num = completedObjectiveCount;
		intLength = Utils.GetIntLength(completedObjectiveCount);
		for (int k = 0; k < intLength; ++k)
		{
			sb[j - i] = Utils.numberChars[num % 10];
			num /= 10;
			i += 1;
		}

		UpdateText();
	}
	
	private void UpdateText()
	{
		label.text = sbField.GetValue(sb) as string;
		if (toggle)
		{
			label.color = altColor;
		}
		else
		{
			label.color = origColor;
		}
		toggle = !toggle;
	}

	public bool IsObjectiveComplete ()
	{
		// Recounts the totals like GetObjectiveStatus and stores each objective's isComplete. With
		// checkInverse set it returns false at the first incomplete objective, leaving the counts
		// partial. When completed is set, every stat counts as exactly at its target.
		bool isComplete = true;
		totalObjectiveCount = 0;
		completedObjectiveCount = 0;

		for (int i = 0; i < objectives.Count; ++i) {
			int statVal = 0;
			if (completed) {
				statVal = objectives [i].theVal;
			} else {
				statVal = GetStatValue (objectives [i]);
			}
			objectives [i].isComplete = gameState.CompareValues(objectives [i].operand, statVal, objectives [i].theVal);
			statVal = Mathf.Clamp(statVal, 0, objectives [i].theVal);


			completedObjectiveCount += statVal;
			totalObjectiveCount += objectives [i].theVal;
			if ( UnityEngine.Debug.isDebugBuild ) UnityEngine.Debug.Log( i + ". totalObjectiveCount: " + totalObjectiveCount );

			if (!objectives [i].isComplete) {
				if (checkInverse) {
					return false;
				} else {
					isComplete = false;
				}
			}
		}

		return isComplete;
	}

	public int GetObjectiveStatus ()
	{
		int returnVal = 1;
		totalObjectiveCount = 0;
		completedObjectiveCount = 0;

		for (int i = 0; i < objectives.Count; ++i) {
			int statVal = 0;
			if (completed) {
				statVal = objectives [i].theVal;
			} else {
				statVal = GetStatValue (objectives [i]);
			}
			// Only the counted progress is capped at the target; the status compares the stat itself.
			completedObjectiveCount += Mathf.Clamp(statVal, 0, objectives [i].theVal);
			totalObjectiveCount += objectives [i].theVal;

			// The first objective whose comparison is not 1 decides the status; later objectives
			// still add to the counts.
			if (returnVal == 1) {
				returnVal = gameState.Compare (objectives [i].operand, statVal, objectives [i].theVal);
			}
		}

		return returnVal;
	}

	void ObjectiveComplete () {
		if ( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log("<color=cyan>Objective Complete</color>");

		if (label != null) {
			// Same colour UIObjectiveItem gives completed rows.
			label.color = new Color(1.0f, 0.8f, 0.4f, 1.0f);
		}

		if ( overlayCompleteIcon ) {
			fullIcon.SetActive(true);
		} else {
			fullIcon.SetActive(false);
		}

		completeIcon.SetActive(true);
		emptyIcon.SetActive(false);
		failedIcon.SetActive(false);
        Image img = completeIcon.GetComponent<Image>();
		img.enabled = true;

		if (progressBar != null){
			progressBar.gameObject.SetActive(false);
		}
	}

	void ObjectiveFailed () {
		if ( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log("<color=cyan>Objective Failed</color>");

		if (label != null) {
			label.color = Color.white;
		}
		
		if ( overlayFailedIcon ) {
			emptyIcon.SetActive(true);

		} else {
			emptyIcon.SetActive(false);
		}

		failedIcon.SetActive(true);
		completeIcon.SetActive(false);
        fullIcon.SetActive(false);
        // The empty icon's Image is enabled even when overlayFailedIcon has left that object
        // inactive.
        Image img = emptyIcon.GetComponent<Image>();
        img.enabled = true;

		if (progressBar != null){
			progressBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reads the stat boxed as object and narrows it to int. Floats are truncated toward zero, and
	/// CodeStage.AntiCheat obscured types are decrypted first; an obscured uint above int.MaxValue
	/// comes out negative. Missing members, null and unknown types all give 0.
	/// </summary>
	int GetStatValue(ObjectiveMeterStat stat) {
		object value = null;
		if (stat.isProperty) {
			if (stat.propertyInfo == null) {
				return 0;
			} 
			value = gameState.playStats.GetStat<object>(stat.propertyInfo);
		}
		else {
			if (stat.fieldInfo == null) {
				return 0;		
			}
			value = gameState.playStats.GetStat<object>(stat.fieldInfo);
		}

		if (value is int) {
			return (int)value;
		}
		else if (value is ushort) {
			return (ushort)value;
		}
		else if (value is short) {
			return (short)value;
		}
		else if (value is byte) {
			return (byte)value;
		}
		else if (value is float) {
			return (int)(float)value;
		}
		else if (value is CodeStage.AntiCheat.ObscuredTypes.ObscuredByte) {
			return ((CodeStage.AntiCheat.ObscuredTypes.ObscuredByte)value).GetDecrypted();
		}
		else if (value is CodeStage.AntiCheat.ObscuredTypes.ObscuredUShort) {
			return ((CodeStage.AntiCheat.ObscuredTypes.ObscuredUShort)value).GetDecrypted();
		}
		else if (value is CodeStage.AntiCheat.ObscuredTypes.ObscuredShort) {
			return ((CodeStage.AntiCheat.ObscuredTypes.ObscuredShort)value).GetDecrypted();
		}
		else if (value is CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt) {
			return (int)((CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt)value).GetDecrypted();
		}
		else if (value is CodeStage.AntiCheat.ObscuredTypes.ObscuredInt) {
			return ((CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)value).GetDecrypted();
		}
		else if (value is CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat) {
			return (int)((CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)value).GetDecrypted();
		} 

		if ( UnityEngine.Debug.isDebugBuild )
			UnityEngine.Debug.Log("<b>" + "isProperty: " + stat.isProperty + " - object type is not known.. returning 0" + "</b>");

		return 0;
	}

	private void OnStartRunning()
	{
		// Each notification restarts the meter with auto-update on, then clears every objective's
		// isComplete flag.
		timeSinceLastUpdate = 0f;

		++runCount;

		if ( runCount > 0 )
        {

			Init(true);

			for ( int i = 0; i < this.objectives.Count; i++ ) {
				objectives[i].isComplete = false;
			}
		}
	}
}
