/*
 * Builds one objective meter per objective of the active level from the ObjectiveCompareFactors
 * table, stacks the meters vertically, and lays an invisible button over the stack that pauses the
 * game when tapped. Start groups the rows by ObjectiveID and adds one stat per row to the current
 * meter's objectives list. It then calls Init on each meter. The two count methods compare each
 * meter's stored completed flag with IsObjectiveComplete to count objectives done overall or done
 * for the first time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Mono.Data.Sqlite;

public class UIObjectiveMeters : MonoBehaviour {

	public Transform objectiveMeter;
	public GameUIManager uiManager;
	public Sprite buttonSprite;

	List<Transform> meters = new List<Transform>();

	/// <summary>
	/// When uiManager is not set in the inspector, it is looked up by the "UIManager" tag.
	/// </summary>
	void Start () {
		if (uiManager == null) {
			uiManager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<GameUIManager>();
		}

		int id;
		int curId = 0;
		Transform meter = null;
		UIObjectiveMeter meterCompeont = null;
		SQLite database = SqlUtils.OpenDB();

		// Ordering by ObjectiveID keeps each objective's rows together, because the loop starts a
		// new meter whenever the id changes.
		SqliteDataReader reader = database.ExecuteQuery ("SELECT ObjectiveID, ObjectiveComplete, CompareFactor, CompareOperand, CompareValue, Icon FROM ObjectiveCompareFactors" +
				" WHERE LevelID = "+Singlet<GameState>.Instance.activeLevelID+
				" ORDER BY ObjectiveID");
		while (reader.Read ()) {
			id = reader.GetInt32(0);
			// curId starts at 0, so rows with ObjectiveID 0 open no meter and are dropped by the
			// null check below.
			if (curId != id) {
				curId = id;
				meter = Instantiate(objectiveMeter) as Transform;
				meter.SetParent(transform, false);
				meters.Add(meter);

				meterCompeont = meter.GetComponent<UIObjectiveMeter>();
				// The completed flag is read only from the first row of each objective.
				meterCompeont.completed = reader.GetBoolean(1);
			}

			if (meterCompeont != null) {
				ObjectiveMeterStat stat = new ObjectiveMeterStat();
				stat.statName = reader.GetString(2);
				stat.operand = reader.GetString(3);
				stat.theVal = reader.GetInt32(4);
				if (!reader.IsDBNull (5))
					stat.spriteName = reader.GetString(5);
				else
					stat.spriteName = null;
				meterCompeont.objectives.Add(stat);
			}
		}
		reader.Close ();
		reader = null;

		for (int i = 0; i < meters.Count; ++i) {
			Vector3 pos = meters[i].localPosition;
			// Each meter sits 65 units below the one before it, after a 20-unit top offset, so
			// meter i = 2 moves down by 2*65 + 20 = 150.
			meters[i].localPosition = new Vector3(pos.x, pos.y - (i*65) - 20);
			meters[i].GetComponent<UIObjectiveMeter>().Init(true);
		}

		if (meters.Count > 0) {

			//Drop down invis button
			GameObject button = new GameObject("objectivesButton", typeof(RectTransform));
			button.transform.SetParent(transform, false);
			RectTransform trans = button.GetComponent<RectTransform>();
			Image img = button.AddComponent<Image>();
			Button buttonComp = button.AddComponent<Button>();
			trans.pivot = new Vector2(0.5f, 1f);
			trans.anchorMax = trans.anchorMin = new Vector2(0f, 1f);
			trans.anchoredPosition = meters[0].GetComponent<RectTransform>().anchoredPosition + new Vector2(0f, -61);
			// The button covers the whole stack: three meters give a button 60 wide and 195 tall.
			trans.sizeDelta = new Vector2(60f, meters.Count*65f);
			img.color = Color.clear;
			img.sprite = buttonSprite;
			buttonComp.onClick.AddListener(OnButtonClick);
			uiManager.hideOnDead.Add(button);
		}
	}

	void OnButtonClick() {
		uiManager.PauseGameButton();
	}

	public int GetCompletedObjectivesCount() {
		int count = 0;
		UIObjectiveMeter meter;
		for (int i = 0; i < meters.Count; ++i) {
			meter = meters[i].GetComponent<UIObjectiveMeter>();
			if (meter.completed || meter.IsObjectiveComplete()) {
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts meters that were not marked completed at load but now pass IsObjectiveComplete.
	/// </summary>
	public int GetNewlyCompletedObjectivesCount() {
		int count = 0;
		UIObjectiveMeter meter;
		for (int i = 0; i < meters.Count; ++i) {
			meter = meters[i].GetComponent<UIObjectiveMeter>();
			if (!meter.completed && meter.IsObjectiveComplete()) {
				++count;
			}
		}
		return count;
	}

}
