/*
 * Shows the ability icons the player's character level has unlocked. The row is filled out to nine
 * slots with blank icons, which are cloned from a template and reused each time the object is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAbilitiesDisplay : MonoBehaviour {
	public GameObject[] abilityIcons;
	public GameObject blankIcon;
	
	private List<GameObject> blankIcons = new List<GameObject>();
	
	void OnEnable () {
		int characterLevel = Singlet<GameState>.Instance.characterLevel;
		int currentIcons = 0;

		// Icon i shows once the level reaches i + 2, except index 5 above level 7 and index 7
		// above level 9. At level 8, indices 0–4 and 6 show, which makes six icons and three
		// blanks.
		for (int i = 0; i < abilityIcons.Length; i++) {
			if(characterLevel > 7 && i == 5){
				abilityIcons[i].gameObject.SetActive(false);
			}else if(characterLevel > 9 && i == 7){
				abilityIcons[i].gameObject.SetActive(false);
			}else if (characterLevel < (i + 2)) {
				abilityIcons[i].gameObject.SetActive(false);
			}else{
				abilityIcons[i].gameObject.SetActive(true);
				currentIcons++;
			}
		}
		int blankiconsneeded = 9 - currentIcons;
		RectTransform parent = GetComponent<RectTransform>();
		if(blankiconsneeded > 0){
			// Only the missing blanks are instantiated. Clones from earlier enables are reused,
			// and any beyond the need are turned off below.
			int blankiconsdiff = blankiconsneeded - blankIcons.Count;
			if(blankiconsdiff > 0){
				for (int i = 0; i < blankiconsdiff; i++){
					GameObject blankicon = (GameObject)Instantiate(blankIcon);
					blankicon.GetComponent<RectTransform>().SetParent(parent, false);
					blankIcons.Add(blankicon);
				}
			}
			for (int i = 0; i < blankiconsneeded; i++){
				blankIcons[i].SetActive(true);
			}
		if(blankiconsdiff < 0){
			for(int i = blankiconsneeded; i < blankIcons.Count; i++){
				blankIcons[i].SetActive(false);
			}
		}
		}
		// The template itself stays hidden. Clones are switched on above, so cloning an inactive
		// template still works.
		blankIcon.SetActive(false);
	}
}
