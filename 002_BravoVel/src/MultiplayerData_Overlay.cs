/*
 * Overlay whose SetActive always hides it, whatever state is requested.
 */
using UnityEngine;

public class MultiplayerData_Overlay : CGameOverlay {
    public UILabel[] playerLabels = null;



    public override void SetActive(bool b) {
        base.SetActive(false);
        return;
    }

} //class MultiplayerData_Overlay
