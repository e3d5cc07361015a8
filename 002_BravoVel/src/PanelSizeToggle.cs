/*
 * Opens and closes a clipped NGUI panel with a spring animation. Its open height comes from the
 * number of active grid rows. The open and close buttons swap visibility so that only the one that
 * applies is shown. The panel object is deactivated once the close animation finishes, and IsOpen
 * reads that active state.
 */
using UnityEngine;

public class PanelSizeToggle : MonoBehaviour {
    public UIButton[] buttonOpen;
    public UIButton[] buttonClose;
    public UIPanel panelResize;
    public UIGrid grid;

    /// <summary>
    /// The clip range captured in Awake is the closed size, and every close springs back to it.
    /// </summary>
    private Vector4 initialClip;
    private Vector4 openClip;

    private void Awake() {
        initialClip = panelResize.clipRange;

        // Assign listeners
        for (int i = 0; i < buttonOpen.Length; i++) {
            EventDelegate.Add(buttonOpen[i].onClick, OpenPanel);
        }
        for (int i = 0; i < buttonClose.Length; i++) {
            EventDelegate.Add(buttonClose[i].onClick, ClosePanel);
        }
    }

    public bool IsOpen {
        get {
            return panelResize.isActiveAndEnabled;
        }
    }

    void CalculateOpenClip() {
        float newHeight = 0;
        for (int i = 0; i < grid.transform.childCount; ++i) {
            if (grid.transform.GetChild(i).gameObject.activeSelf) {
                newHeight += grid.cellHeight;
            }
        }
        // Height is cellHeight times the number of active children, and y shifts by half the
        // growth so the top edge stays put. For example, with y=0, w=100 and 3 rows of 50, the
        // height is 150 and y becomes -25; the top edge stays at 50.
        openClip = new Vector4(initialClip.x, initialClip.y - ((newHeight - initialClip.w) / 2.0f), initialClip.z, newHeight);
    }

    void OpenPanel() {
        CalculateOpenClip();
        // The panel must be active before the spring starts, or nothing is shown animating open.
        panelResize.gameObject.SetActive(true);
        SpringPanelSize.Begin(panelResize.gameObject, openClip, 10.0f);

        for (int i = 0; i < buttonOpen.Length; i++) {
            NGUITools.SetActive(buttonOpen[i].gameObject, false);
        }
        for (int i = 0; i < buttonClose.Length; i++) {
            NGUITools.SetActive(buttonClose[i].gameObject, true);
        }
    }

    void ClosePanel() {
        SpringPanelSize.Begin(panelResize.gameObject, initialClip, 10.0f);
        // The callback is set after Begin, which is where the SpringPanelSize component is read,
        // and the panel is hidden only when the shrink ends.
        panelResize.GetComponent<SpringPanelSize>().onFinished = () => {
            panelResize.gameObject.SetActive(false);
        };

        for (int i = 0; i < buttonOpen.Length; i++) {
            NGUITools.SetActive(buttonOpen[i].gameObject, true);
        }
        for (int i = 0; i < buttonClose.Length; i++) {
            NGUITools.SetActive(buttonClose[i].gameObject, false);
        }
    }

    /// <summary>
    /// Jumps to the open or closed state, recomputing the open clip from the current rows when
    /// opening.
    /// </summary>
    public void SetOpen(bool b){
        if (b) {
            panelResize.gameObject.SetActive(true);
        } 
        if (b) {
            CalculateOpenClip();
        }
        for (int i = 0; i < buttonOpen.Length; i++) {
            NGUITools.SetActive(buttonOpen[i].gameObject, !b);
        }
        for (int i = 0; i < buttonClose.Length; i++) {
            NGUITools.SetActive(buttonClose[i].gameObject, b);
        }
        SpringPanelSize.Begin(panelResize.gameObject, b ? openClip : initialClip, 10.0f);
        if (!b) {
            panelResize.GetComponent<SpringPanelSize>().onFinished = () => {
                panelResize.gameObject.SetActive(false);
            };
        }
        panelResize.Refresh(true);
    }
}
