/*
 * Pressing down sends the target step's game screen a message to jump to that step.
 */
using UnityEngine;

public class JumpToSubScreenButton : MonoBehaviour
{
    public IGameSetupSubScreen subScreen;

    public void OnPress(bool pressed)
    {
        if(pressed)
        {
			subScreen.gameScreen.SendMessage ("JumpToSubScreen", subScreen);
        }
    }
}
