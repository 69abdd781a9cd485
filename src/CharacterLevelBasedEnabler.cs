using UnityEngine;

public class CharacterLevelBasedEnabler : MonoBehaviour
{
    public Behaviour component;
    //the level of the character at or below which the behaviour should be disabled
    public int characterLevel;
	
    void Start ()
    {
        if (Singlet<GameState>.Instance.characterLevel <= characterLevel)
            component.enabled = false;
        else
            component.enabled = true;
    }
}
