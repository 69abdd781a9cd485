/*
 * Builds the objective rows for the active level each time the window is enabled, by cloning a
 * hidden template row once per objective. Level 40 gets a single message row and no database read.
 * Every other level reads its objectives from LevelObjectives and each objective's conditions from
 * LevelObjectiveConditions. The window type decides what the conditions do: the end window tests
 * them and records newly met objectives, the pause window feeds them to a progress meter, and
 * other windows only set icons. On the end window the bonus is added to the score and saved, and
 * the met objectives are marked in the database. After a 0.5 s delay a chain then runs in order:
 * PlayLevelComplete, ObjectivesComplete, CountStars, then PlayBonus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mono.Data.Sqlite;
using System.Data;
using System.Data.Common;
using System.Text; 
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;

public class ObjectivesWindow : MonoBehaviour
{
    /// <summary>
    /// Template row, hidden after each refresh. Clones are parented to its parent, so they lay out
    /// beside it.
    /// </summary>
    public RectTransform objectiveItem;
    public ObjectiveWindowType windowType;
    public GameObject starsCollected;
    public GameObject bonus;
    public Text bonusText;
    public PlayStatDisplay score;
    public FBRank rank;
    public Animator levelCompleteAnimator;
    public Transform reviveObject;
    public Text windowTitle;
    public GameObject levelCompleteStar;
    public Button boostButton;

    /// <summary>
    /// Rows built by the last refresh, in query order. The values in justCompletedIndexes are
    /// positions in this list.
    /// </summary>
    List<UIObjectiveItem> objectives = new List<UIObjectiveItem>();
    /// <summary>
    /// Filled in the same loop as justCompletedIndexes, so entry i of each refers to the same
    /// objective. The IDs build the UPDATE statement and the indexes drive the row animations.
    /// </summary>
    List<int> justCompletedIDs = new List<int>();
    List<int> justCompletedIndexes = new List<int>();

    protected RectTransform rectTrans;
    /// <summary>
    /// Score before the bonus was added. PlayBonus uses it as the start of the score count-up.
    /// </summary>
    int currentValue;
    GameState gameState;
    Animator animator;

    void Awake()
    {
        gameState = Singlet<GameState>.Instance; 
        animator = GetComponent<Animator>(); 
    }

    /// <summary>
    /// Resets both animators before rebuilding, so a reopened window replays its animations from
    /// the start.
    /// </summary>
    void OnEnable()
    {
        if (animator != null)
        {
            animator.SetTrigger(HashIDs.reset);
        }

        if (levelCompleteAnimator != null)
        {
            levelCompleteAnimator.SetBool("justCompleted", false);
        }

        RefreshObjectives(); 
    }

    void OnDisable()
    {
        // Drops a pending PlayLevelComplete call if the window is hidden during the 0.5 s delay.
        CancelInvoke();
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, but the list is emptied at once, so a
    /// rebuild in the same frame starts from an empty list.
    /// </summary>
    void ClearObjectives()
    {
        if (objectives.Count > 0)
        {
            for (int i = objectives.Count - 1; i >= 0; i--)
            {
                Destroy(objectives[i].gameObject);
            }
            objectives.Clear();
        }
    }

    void RefreshObjectives()
    {
        // A level ID below zero means no level is active, and the window is left unchanged.
        if (gameState.activeLevelID > -1)
        {
            ClearObjectives(); 
            justCompletedIDs.Clear();
            justCompletedIndexes.Clear();
            int objectiveID = 0;
            bool complete = false;   
            string language = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");

            // The language code becomes a column suffix: "en" keeps the base Objective column.
            // "pt-BR" becomes "_pt_BR" and selects Objective_pt_BR. Any character other than a
            // letter, digit or underscore is removed.
            if (language == "en")
            {
                language = string.Empty;
            }
            else
            {
                language = "_" + Regex.Replace(language.Replace('-', '_'), "[^A-Za-z0-9_]", string.Empty);
            }

            // Level 40 shows one fixed message row instead of objectives.
            if (gameState.activeLevelID == 40)
            {            
                if (windowTitle != null)
                {
                    windowTitle.text = GameStrings.Get("IMPORTANTMESSAGE"); 
                }
          
                var newItem = Instantiate(objectiveItem) as RectTransform; 
                newItem.gameObject.SetActive(true);
                newItem.SetParent(objectiveItem.parent, false);

                var item = newItem.GetComponent<UIObjectiveItem>(); 
                objectives.Add(item); 
                item.label.text = GameStrings.Get("BEAMDAMAGED"); 
                item.label.fontSize = 50;

                // The meter is disabled and all its icons hidden, because this row tracks no
                // progress.
                var objectiveMeter = item.GetComponent<UIObjectiveMeter>(); 
                if (objectiveMeter != null)
                {
                    objectiveMeter.enabled = false;  
                    objectiveMeter.emptyIcon.SetActive(false); 
                    objectiveMeter.completeIcon.SetActive(false);
                    objectiveMeter.fullIcon.SetActive(false);
                    objectiveMeter.failedIcon.SetActive(false); 
                    item.HideObjectiveIcon(); 
                }
                else
                {
                    item.emptyIcon.gameObject.SetActive(false); 
                    item.completeIcon.gameObject.SetActive(false); 
                }

                // The left padding is removed because the row has no icon.
                var horizontalLayout = item.GetComponent<HorizontalLayoutGroup>(); 
                horizontalLayout.padding.left = 0; 
                horizontalLayout.padding.right = 30;

            
                // The template is hidden so it does not appear as an extra row. Because clones
                // copy its inactive state on later refreshes, each clone is activated explicitly.
                objectiveItem.gameObject.SetActive(false);
                item.HideObjectiveIcon();
            }
            else
            {
                if (windowTitle != null)
                {
                    if (windowType == ObjectiveWindowType.EndWindow)
                    {
                        windowTitle.text = string.Format(GameStrings.Get("LEVELCOMPLETE"), gameState.activeLevelID);
                    }
                    else
                    {
                        windowTitle.text = string.Format(GameStrings.Get("LEVELOBJECTIVES"), gameState.activeLevelID);
                    }

                }

                SQLite db = SqlUtils.OpenDB();
                SqliteDataReader reader = db.ExecuteQuery("SELECT ObjectiveID, Objective" + language + ", ObjectiveComplete FROM LevelObjectives WHERE LevelID = " + gameState.activeLevelID);
                // Position of the current row in objectives, which becomes the row's entry in
                // justCompletedIndexes when the objective is met.
                int count = 0;
                while (reader.Read())
                {
                    objectiveID = reader.GetInt16(0);
                    complete = reader.GetBoolean(2);
                    var newItem = Instantiate(objectiveItem) as RectTransform;
                    newItem.gameObject.SetActive(true); 
                    newItem.SetParent(objectiveItem.parent, false); 
                 
                    var item = newItem.GetComponent<UIObjectiveItem>();
                    objectives.Add(item);
                    item.label.text = reader.GetString(1);
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(transform.name + " - objectiveID: " + objectiveID + ", complete: " + complete);
                    }
                    item.SetCompleteState(complete);
                    // Each branch below reads this reader to the end. It is closed before the next
                    // objective is read.
                    SqliteDataReader conditionReader = db.ExecuteQuery("SELECT CompareFactor, CompareOperand, CompareValue, Icon FROM LevelObjectiveConditions WHERE ObjectiveID = " + objectiveID);
                    // Objectives already complete are not evaluated again; they only get their
                    // icon.
                    if (!complete)
                    {
                        if (windowType == ObjectiveWindowType.EndWindow)
                        {
                            // Every condition must pass. An objective with no condition rows
                            // leaves this true and counts as met.
                            bool goodToGo = true; 
                            while (conditionReader.Read())
                            {
                                if (!gameState.IsObjectiveNowComplete(conditionReader.GetString(0), conditionReader.GetString(1), conditionReader.GetInt16(2)))
                                {
                                    goodToGo = false; 
                                }
                                // Each condition row overwrites the icon, so the last row's icon
                                // is the one shown.
                                if (!conditionReader.IsDBNull(3))
                                {
                                    item.SetObjectiveIcon(conditionReader.GetString(3));
                                }
                                else
                                {
                                    item.HideObjectiveIcon();
                                }
                            }
                            if (goodToGo)
                            {
                                // Counted now; the database row is marked complete below, when the
                                // score is saved.
                                justCompletedIDs.Add(objectiveID);
                                justCompletedIndexes.Add(count);
                                // Counted now; the database row is marked complete below, when the
                                // score is saved.
                                gameState.playStats.objectivesCompleted++; 
                            }
                        }
                        else if (windowType == ObjectiveWindowType.PauseWindow)
                        {
                            // Each condition becomes one stat on the meter. Init runs only after
                            // all the stats are added.
                            var objectiveMeter = newItem.GetComponent<UIObjectiveMeter>(); 
                            if (objectiveMeter != null)
                            {
                                objectiveMeter.enabled = true; 
                                while (conditionReader.Read())
                                {
                                    ObjectiveMeterStat stat = new ObjectiveMeterStat(); 
                                    stat.statName = conditionReader.GetString(0);
                                    stat.operand = conditionReader.GetString(1); 
                                    stat.theVal = conditionReader.GetInt32(2); 
                                    objectiveMeter.objectives.Add(stat);
                                    if (!conditionReader.IsDBNull(3))
                                    {
                                        item.SetObjectiveIcon(conditionReader.GetString(3));
                                    }
                                    else
                                    {
                                        item.HideObjectiveIcon();
                                    }
                                }
                                objectiveMeter.Init(false);
                            }
                        }
                        else
                        {
                            while (conditionReader.Read())
                            {
                                if (!conditionReader.IsDBNull(3))
                                {
                                    item.SetObjectiveIcon(conditionReader.GetString(3));
                                }
                                else
                                {
                                    item.HideObjectiveIcon();
                                }
                            }
                        }
                    }
                    else
                    {
                        while (conditionReader.Read())
                        {
                            if (!conditionReader.IsDBNull(3))
                            {
                                item.SetObjectiveIcon(conditionReader.GetString(3));
                            }
                            else
                            {
                                item.HideObjectiveIcon();
                            }
                        }
                    }
                    conditionReader.Close();
                    conditionReader = null;
                    count++;
                }
                reader.Close();
                reader = null;
                // The template is hidden again so it does not show among the generated rows.
                objectiveItem.gameObject.SetActive(false);

                if (windowType == ObjectiveWindowType.EndWindow)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameState.playStats.objectivesCompleted + " Objectives Complete");
                    }

                    if (starsCollected != null)
                    {
                        starsCollected.SetActive(false);
                    }
                    if (bonus != null)
                    {
                        bonus.SetActive(false);
                    }
               
                    // A bonus of 2000 is set for one met objective and 5000 for two. Any other
                    // count leaves bonusScore as it was before this step. Finishing with the flyer
                    // adds 3000, so two objectives plus the flyer give 8000.
                    int completedCount = justCompletedIDs.Count;

                    if (completedCount == 1)
                    {
                        gameState.playStats.bonusScore = 2000;
                    }
                    else if (completedCount == 2)
                    {
                        gameState.playStats.bonusScore = 5000;
                    }
        
                    if (gameState.playStats.levelCompleteWithFlyer > 0)
                    {
                        gameState.playStats.bonusScore += 3000; 
                    }
                    // Captured before the bonus is added, so the count-up in PlayBonus starts from
                    // the old total.
                    currentValue = gameState.gameStats.score;
                    // The display is refreshed to show the pre-bonus score, then disabled. The
                    // animated move to the new total happens in PlayBonus.
                    var scoreDisplay = score.GetComponent<ScoreDisplay>();
                    scoreDisplay.Refresh();
                    scoreDisplay.enabled = false;
                    gameState.gameStats.score += gameState.playStats.bonusScore.GetDecrypted();
                    gameState.playStats.score += gameState.playStats.bonusScore.GetDecrypted();
                    // The score, bonus included, is saved here, before any animation runs, and
                    // with it the objectives just met, so a window closed early loses neither.
                    gameState.SavePlayerPrefs();
                    // IDs 12 and 15 give the statement "UPDATE LevelObjectives SET
                    // ObjectiveComplete = 1 WHERE ObjectiveID IN (12,15)". SaveDB then stores the
                    // change.
                    if (justCompletedIDs.Count > 0)
                    {
                        SQLite sql = SqlUtils.OpenDB(); 
                        string sqlQuery = "UPDATE LevelObjectives SET ObjectiveComplete = 1 WHERE ObjectiveID IN ("; 

                        for (int i = 0; i < justCompletedIDs.Count; i++)
                        {
                            if (i > 0)
                            {
                                sqlQuery += ",";
                            }
                            sqlQuery += (justCompletedIDs[i].ToString());
                        }
                        sqlQuery += ")";
                        sql.ExecuteNonQuery(sqlQuery); 
                        SqlUtils.SaveDB(); 
                    }
                    // Starts the animation chain after 0.5 s. OnDisable cancels this call.
                    Invoke("PlayLevelComplete", 0.5f);
                }
                else if (levelCompleteStar != null)
                {
                    // On windows other than the end window, the star shows once the level has been
                    // completed at least once.
                    if (gameState.GetLevelCompletedCount() > 0)
                    {
                        levelCompleteStar.SetActive(true);
                    }
                    else
                    {
                        levelCompleteStar.SetActive(false);
                    }
                }

                if (boostButton != null)
                {
                     boostButton.enabled = Singlet<MenuUIManager>.Instance.storeActive; 
                }
            }
        }
    }

    /// <summary>
    /// Sets the level-complete animation and its sound, then hands off to the per-objective
    /// sequence.
    /// </summary>
    void PlayLevelComplete()
    {
        if (levelCompleteAnimator != null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("triggering levelComplete anim");
            }
            levelCompleteAnimator.SetBool("justCompleted", true);
            MasterAudio.PlaySoundAndForget("objectiveComplete");
        }
        StartCoroutine(ObjectivesComplete()); 
    }

    /// <summary>
    /// Each newly met row plays its completion effect 0.5 s after the previous one, in the order
    /// the rows were listed. The star counter follows only if starsCollected is assigned.
    /// </summary>
    IEnumerator ObjectivesComplete()
    {
        yield return Yielders.Get(0.5f); 
        if (justCompletedIDs.Count > 0)
        {
            for (int i = 0; i < justCompletedIndexes.Count; i++)
            {
                yield return Yielders.Get(0.5f); 
                objectives[justCompletedIndexes[i]].JustCompleted(); 
                MasterAudio.PlaySoundAndForget("objectiveComplete");
            }
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log("should be activating starsCollected");
        }

        if (starsCollected != null)
        {
            yield return Yielders.Get(0.5f); 
            starsCollected.SetActive(true);
            starsCollected.GetComponent<Animator>().SetTrigger(HashIDs.reset);
            MasterAudio.PlaySoundAndForget("hitStarBell");
            yield return Yielders.Get(0.5f); 
            // CountStars reads starsCollected, so it is started only inside this null check.
            StartCoroutine(CountStars());
        } 
        
    }

    IEnumerator CountStars()
    {
        // This local counter is separate from the field of the same name, which PlayBonus still
        // needs as the pre-bonus score.
        int currentValue = 0;
       
        Transform starCount = starsCollected.transform.GetChild(0);
        var tm = starCount.GetComponent<Text>();

        MasterAudio.PlaySoundAndForget("scorePop");

        while(currentValue < gameState.playStats.stars)
        {
            // The step is the star total times the frame time, rounded up, so the count rises by
            // at least one per frame. For 120 stars at 60 fps, the step is 2 per frame and the
            // count takes about one second. With zero stars the loop does not run.
            currentValue += Mathf.CeilToInt(gameState.playStats.stars * Time.deltaTime);
            if (currentValue > gameState.playStats.stars)
            {
                currentValue = gameState.playStats.stars; 
            }
            tm.text = currentValue.ToString(); 
            yield return null;
        }
        // Stops the looping pop sound, then moves on to the bonus.
        MasterAudio.StopAllOfSound("scorePop");
        StartCoroutine(PlayBonus());
    }

    IEnumerator PlayBonus()
    {
        // With no positive bonus, or no bonus object, the score display and the rank are left
        // untouched.
        if (gameState.playStats.bonusScore > 0 && bonus != null)
        {
            if (bonusText != null)
            {
                bonusText.text = "+" + gameState.playStats.bonusScore.ToString(); 
            }
            yield return Yielders.Get(0.5f);
            bonus.SetActive(true);
            bonus.GetComponent<Animator>().SetTrigger(HashIDs.reset);
            MasterAudio.PlaySoundAndForget("bonusPoints");
            yield return Yielders.Get(1f); 
            var statDisplay = score.GetComponent<PlayStatDisplay>();
            if (statDisplay != null)
            {
                // Passes the pre-bonus score kept in currentValue and the new total that includes
                // the bonus.
                statDisplay.SetValue(1f, currentValue, gameState.gameStats.score.GetDecrypted());
            }
            rank.GetRank(); 
        }
    }
}
