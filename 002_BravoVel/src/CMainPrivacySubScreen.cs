/*
 * Once enabled, waits until the end of the frame, then tells the privacy policy table to
 * reposition its rows.
 */
using UnityEngine;
using System.Collections;

public class CMainPrivacySubScreen : CMainSubScreen
{
    public UITable privacyPolicyTable;

    public void OnEnable()
    {
        StartCoroutine(waitToReposition());
    }

    private IEnumerator waitToReposition()
    {
        yield return new WaitForEndOfFrame();
        privacyPolicyTable.repositionNow = true;
    }
}
