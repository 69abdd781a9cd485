/*
 * Redeems promo codes typed on the on-screen keyboard. Update polls the keyboard and hands
 * finished, non-empty text to CheckPromoCode, which encrypts the code, matches it against active
 * rows of the Promos table, decrypts the stored offer and, if it is unused and unexpired, applies
 * it to the store, PlayerPrefs or level progress, marks the promo used, shows a dialog and reports
 * one of five outcomes through ReportToAnalytics.
 */
using UnityEngine;
using PreviewLabs;
using System;
using System.Data;
using Mono.Data.Sqlite;
using DarkTonic.MasterAudio;
using TouchScreenKeyboard = UnityEngine.TouchScreenKeyboard;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class PromoManager : Singlet<PromoManager> 
{
	private            TouchScreenKeyboard  keyboard;
	/// <summary>
	/// Key for encrypting entered codes and decrypting stored offers; stored codes are matched in
	/// encrypted form, so rows only match while this key is unchanged.
	/// </summary>
	private            string               passPhrase    = "Do_Not_Attempt_To_Hack_This";
    /// <summary>
    /// Separates the fields of a decrypted offer.
    /// </summary>
    private            char                 dataDelim     = '|';

	public void  OnClick ()
	{
		keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false, false, false, false, "Promo Code");

        if (Debug.isDebugBuild)
        {
            Debug.Log("Promo Button Clicked");
        }
	}

	void  Update ()
	{
		if(keyboard != null && keyboard.done)
		{
			string value = keyboard.text;
			
			// Clearing the keyboard first means each finished entry is processed once.
			keyboard = null;
			
            if (!string.IsNullOrEmpty(value))
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Promo Code Entered");
                }
                
                CheckPromoCode(value);
			}
        }
    }
    
    public void CheckPromoCode(string code)
    {
        // Codes are compared after trimming and uppercasing, so " abc " and "ABC" match the same
        // row.
        code = code.Trim().ToUpper();

        string encryptedCode = StringCipher.Encrypt(code, passPhrase);
        bool validCode = false;
        string promoDatabaseCode = string.Empty;
        string promoData = string.Empty;
        bool promoUsed = false;

        // The connection stays open across both lookups and the updates below; it is closed after
        // marking the promo used.
        SQLite database = SqlUtils.OpenDB();
        // Matching compares ciphertexts, which relies on Encrypt giving the same output for the
        // same code and key; the scan stops at the first active match.
        SqliteDataReader dataReader = database.ExecuteQuery("SELECT PromoCode FROM Promos WHERE PromoActive = 1");

        while (dataReader.Read())
        {
            promoDatabaseCode = dataReader.GetString(0);

            if (promoDatabaseCode == encryptedCode) 
            {
                validCode = true;
                break;
            }
        }

        // The reader is closed before the next query reuses the same database object.
        dataReader.Close();
        dataReader = null;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Promo Code Found: " + validCode);
        }

        if (validCode)
        {
            // The matched code is used again to fetch the offer; quotes are doubled to keep the
            // SQL literal intact.
            dataReader = database.ExecuteQuery("SELECT PromoData, PromoUsed FROM Promos WHERE PromoCode = '" + promoDatabaseCode.Replace("'", "''") + "'");

            if (dataReader.Read()) 
            {
                promoData = dataReader.GetString(0);
                promoUsed = dataReader.GetBoolean(1);
            }

            dataReader.Close();
            dataReader = null;

            // Stored offers are encrypted with the same key as the codes.
            promoData = StringCipher.Decrypt(promoData, passPhrase);

            // Fields used: 0 offer type, 1 character, product, PlayerPrefs key or level file, 2
            // amount or level order, 3 description, 5 expiry date.
            string[] offer = promoData.Split(dataDelim);

            if (Debug.isDebugBuild)
            {
                Debug.Log("Promo string: " + dataDelim);
            }

            // Already-redeemed codes show a message and report status 3 without changing anything.
            if (promoUsed)
            {
                DialogWindowManager.Open(GameStrings.Get("PROMOCODEUSED"), new DialogWindowResult[] { DialogWindowResult.OK });

                // Field 3 of the offer goes to analytics as the description.
                ReportToAnalytics(3, code, offer[3]);

                return;
            }

            // DateTime.Parse reads the expiry using the current culture's date format.
            DateTime offerDate = DateTime.Parse(offer[5]);
            DateTime today = DateTime.Today;

            if (Debug.isDebugBuild)
            {
                Debug.Log("Promo Date: " + offerDate.ToString() + " today: " + today.ToString());
            }

            // Only dates are compared, so an offer stays valid through its whole expiry day.
            if (offerDate.Date >= today.Date) 
            {
                string offerString = null;

                if (offer[0] == StoreProductType.Character.ToString()) 
                {
					// Character offers unlock the character named in field 1; product offers
					// process it as if purchased.
					Singlet<Store>.Instance.PerformCharacterUnlock(offer[1]);
					offerString = string.Format(GameStrings.Get("PROMOSUCCESS"), offer[3], "unlocked");
                } 
                else if (offer[0] == StoreProductType.Product.ToString()) 
                {
                    Singlet<Store>.Instance.ProcessPurchasedProduct(offer[1]);
                    offerString = string.Format(GameStrings.Get("PROMOSUCCESS"), offer[3], "granted");
                }
                else if (offer[0] == StoreProductType.Upgrade.ToString())
                {
                    // Upgrade offers only produce the success message here.
                    offerString = string.Format(GameStrings.Get("PROMOSUCCESS"), offer[3], "upgraded");
                }
                else if (offer[0] == StoreProductType.Powerup.ToString()) 
                {
                    int powerupAmount = 0;
                    
                    // The amount in field 2 is added to the PlayerPrefs integer named by field 1;
                    // a non-number turns the result into an error.
                    if (int.TryParse(offer[2], out powerupAmount))
                    {
                        PlayerPrefs.SetInt(offer[1], PlayerPrefs.GetInt(offer[1], 0) + powerupAmount);

                        offerString = string.Format(GameStrings.Get("PROMOSUCCESS"), offer[3], "granted");
                    }
                    else 
                    {
                        validCode = false;

                        offerString = GameStrings.Get("ERRORSUPPORT");
                    }
                }
                else if (offer[0] == StoreProductType.Level.ToString())
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("Promo fields: " + offer);
                    }

                    int highestLevelOrder = 0;
                    bool success = false;
                    
                    // A level file in field 1 is looked up for its LevelOrder; otherwise field 2
                    // must hold a positive order. Either way the result is the highest order to
                    // unlock.
                    if (!string.IsNullOrEmpty(offer[1]))
                    {
                        highestLevelOrder = database.ExecuteScalar("SELECT LevelOrder FROM Levels WHERE LevelFile = '" + offer[1].Replace("'", "''") + "';");
                        
                        if (highestLevelOrder > 0)
                        {
                            success = true;
                        }
                    }
                    else if (int.TryParse(offer[2], out highestLevelOrder) && highestLevelOrder > 0)
                    {
                        success = true;
                    }
                    else 
                    {
                        validCode = false;

                        offerString = GameStrings.Get("ERRORSUPPORT");
                    }

                    if (success)
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("highest levelOrder: " + highestLevelOrder);
                        }

                        // Marks every active, not yet completed level with order up to that value
                        // as completed; for example, order 7 completes any open levels numbered 1
                        // through 7.
                        database.ExecuteNonQuery("UPDATE Levels SET LevelCompleted = 1 WHERE LevelCompleted = 0 AND LevelActive = 1 AND LevelOrder <= " + highestLevelOrder + ";");
                        
                        // The map lookup and objective top-up happen only on the main menu;
                        // elsewhere offerString stays null and no dialog opens.
                        if (Singlet<GameState>.Instance.mainMenuActive) 
                        {
                            LevelMap theMap = FindObjectOfType<LevelMap>();
                            
                            if (theMap != null) 
                            {
                                int levelID = Singlet<GameState>.Instance.GetHighestLevelCompletedID();

                                if (Debug.isDebugBuild)
                                {
                                    Debug.Log("highest level completed after update: " + levelID);
                                }

                                // Finds the constellation that holds the highest completed level
                                // by comparing ids case-insensitively.
                                SqliteDataReader nDataReader = database.ExecuteQuery("SELECT ConID FROM LevelsAndStars WHERE LevelID = " + levelID + ";");

                                // Default when the highest completed level has no constellation
                                // row or no match: the second-to-last constellation.
                                int highestConstellationIndex = theMap.constellations.Length - 2;

                                if (nDataReader.Read()) 
                                {                                    
                                    for (int i = 0; i < theMap.constellations.Length; i++)
                                    {
                                        if (theMap.constellations[i].Id.ToUpper() == nDataReader.GetString(0).ToUpper()) 
                                        {
                                            highestConstellationIndex = i;
                                            break;
                                        }
                                    }
                                }

                                nDataReader.Close();
                                nDataReader = null;

                                int requiredObjectives = theMap.constellations[highestConstellationIndex].requiredObjectives;
                                int currentObjectiveTotal = Singlet<GameState>.Instance.GetCompletedObjectivesCount();
        
                                // Completes just enough of the earliest open objectives, ordered
                                // by LevelID, to meet the constellation's requirement: required 30
                                // with 22 done marks 8.
                                if (currentObjectiveTotal < requiredObjectives)
                                {
                                    int objectivesNeeded = requiredObjectives - currentObjectiveTotal;
                                    
                                    if (Debug.isDebugBuild)
                                    {
                                        Debug.Log("objectives needed: " + objectivesNeeded);
                                    }

                                    database.ExecuteNonQuery("UPDATE LevelObjectives SET ObjectiveComplete = 1 WHERE ObjectiveID IN (SELECT ObjectiveID FROM LevelObjectives WHERE ObjectiveComplete = 0 ORDER BY LevelID LIMIT " + objectivesNeeded + ");");
                                }
                            
                                offerString = string.Format(GameStrings.Get("PROMOSUCCESS"), offer[3], "unlocked");
                            }
                        }
                    }
                }
                
                // The promo is marked used on every unexpired path, including the error results.
                database.ExecuteNonQuery("UPDATE Promos SET PromoUsed = 1 WHERE PromoCode = '" + promoDatabaseCode.Replace("'", "''") + "'");
                
				SqlUtils.CloseDB(true);
                
                if(!string.IsNullOrEmpty(offerString)) 
                {
                    if (validCode) 
                    {
                        // Fanfare plays only for successful grants.
                        MasterAudio.PlaySoundAndForget("fanFare", 1f, null, 0, "fanFare1");
                    }
                    
                    // A level unlock on the main menu calls ExitLevel when the dialog closes.
                    if (offer[0] == StoreProductType.Level.ToString() && Singlet<GameState>.Instance.mainMenuActive) 
                    {
                        DialogWindow thewindow = DialogWindowManager.Open(offerString, new DialogWindowResult[] {DialogWindowResult.OK});

                        thewindow.OnDialogClose += delegate(DialogWindowResult result) 
                        {
                            Singlet<GameState>.Instance.ExitLevel();
                        };
                    }
                    else 
                    {
                        DialogWindowManager.Open(offerString, new DialogWindowResult[] {DialogWindowResult.OK});
                    }
                }

                if (validCode)
                {
                    ReportToAnalytics(1, code, offer[3]);
                }
                else 
                {
                    ReportToAnalytics(4, code, offer[3]);
                }
            }
            else 
            {
                // Expired offers report status 2 and apply nothing.
                DialogWindowManager.Open(GameStrings.Get("OFFEREXPIRED"), new DialogWindowResult[] {DialogWindowResult.OK});

                ReportToAnalytics(2, code, offer[3]);
            }
        }
        else 
        {
            DialogWindowManager.Open(string.Format(GameStrings.Get("CODEISINVALID"), code), new DialogWindowResult[] {DialogWindowResult.OK});

            // Invalid codes report no description, since no offer was read.
            ReportToAnalytics(0, code);
        }
    }

    /// <summary>
    /// Maps status codes to labels: 0 Invalid, 1 Valid, 2 Expired, 3 Used, 4 Error; any other value
    /// sends an empty label. The label and player progress go to each analytics service enabled in
    /// GameParameters.
    /// </summary>
    private void ReportToAnalytics(int status = 0, string code = null, string description = null)
    {
        string statusOutput = string.Empty;
        
        switch (status) 
        {
            case 0:
                
                statusOutput = "Invalid";
                
                break;
            
            case 1:
                
                statusOutput = "Valid";
                
                break;
                
            case 2:
            
                statusOutput = "Expired";
                
                break;
            
            case 3:
            
                statusOutput = "Used";
                
                break;
            
            case 4:
            
                statusOutput = "Error";
                
                break;
        }
        
        GameState instance = Singlet<GameState>.Instance;

        // Values are converted to strings for this service.
        if (GameParameters.Instance.flurryActive) 
        {
            System.Collections.Generic.Dictionary<string, string> theData = new System.Collections.Generic.Dictionary<string, string>();
            
            theData.Add("Status", statusOutput);
            theData.Add("Highest Level Completed", instance.GetHighestLevelCompletedID().ToString());
            theData.Add("Character Level", instance.characterLevel.ToString());
            theData.Add("Player Revives", instance.playerRevives.ToString());
            theData.Add("Player Score", instance.gameStats.score.ToString());
            theData.Add("Player Stars", instance.gameStats.stars.ToString());
            theData.Add("Player Character", instance.selectedCharacter);

            NerdFlurry.Instance.LogEvent("Promo_Code_Entered", theData, false);
        }

        if (GameParameters.Instance.facebookAnalyticsActive) 
        {
            System.Collections.Generic.Dictionary<string, object> thedata = new System.Collections.Generic.Dictionary<string, object>();

            // This service receives the numeric status plus the code and description rather than
            // the label.
            thedata.Add("fb_success", status);
            thedata.Add("fb_content_id", code);
            thedata.Add("fb_description", description);
            thedata.Add("HighestLevelCompleted", instance.GetHighestLevelCompletedID());
            thedata.Add("CharacterLevel", instance.characterLevel);
            thedata.Add("PlayerRevives", instance.playerRevives);
            thedata.Add("PlayerScore", instance.gameStats.score);
            thedata.Add("PlayerStars", instance.gameStats.stars);
            thedata.Add("PlayerCharacter", instance.selectedCharacter);
            
            FBManager.Instance.LogAppEvent("promo_code_entered", 1f, thedata);
        }
    }
}
