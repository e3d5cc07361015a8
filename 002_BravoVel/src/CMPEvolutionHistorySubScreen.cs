/*
 * Lists every tech evolution of every disease in the world, ordered by turn, in a grid of
 * MPEvolutionHistory rows pooled in panelList. Setup destroys the old rows and creates five fresh
 * ones, then sets currentHistories to -1 so the next Refresh rebuilds. Refresh gathers the
 * TechHistory entries and sorts them. When the count differs from the stored one, it fills rows
 * with SetTech, pads the list to at least five empty rows and hides surplus rows. It repositions
 * the grid only when a row was created or reactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class CMPEvolutionHistorySubScreen : IGameSubScreen
{
    public MPEvolutionHistory contentPrefab;
    public UIDraggablePanel dragPanel;
    public UIGrid contentGrid;

    /// <summary>
    /// -1 cannot match any list count, so the first Refresh after Setup always rebuilds.
    /// </summary>
    private int currentHistories = 0;
    private int currentHistories_P1 = 0;
    private int currentHistories_P2 = 0;

    public List<MPEvolutionHistory> panelList = new List<MPEvolutionHistory>(5);

    /// <summary>
    /// Vertical step for rows created in Refresh: row 7 is moved 7 * 30 = 210 units up from where
    /// AddChild placed it.
    /// </summary>
    private float height = 30f;

    public override void Setup()
    {
        Debug.Log("MP_EVo - Setup");
        base.Setup();

        for (int i = 0; i < panelList.Count; i++)
        {
            Destroy(panelList[i].gameObject);
        }
        panelList.Clear();

        for(int i = 0; i < 5; i++)
        {
            MPEvolutionHistory panel = NGUITools.AddChild(contentGrid.gameObject, contentPrefab.gameObject).GetComponent<MPEvolutionHistory>();
            // Zero-padding makes names sort alphabetically in index order, for example 3 becomes
            // "000003.Line" and 12 becomes "000012.Line".
            panel.name = i.ToString("D6") + ".Line";
            panelList.Add(panel);
        }

        dragPanel.ResetPosition();

        currentHistories = -1;
    }

    public override void SetActive(bool b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
        base.SetActive(b);

        if (b)
        {
            // Lays out the grid again each time the screen is shown.
            contentGrid.Reposition();
        }
    }

    public override void Refresh()
    {
        Debug.Log("MP_EVo - Refresh");
        base.Refresh();

        Disease localDisease = null;

        if (CGameManager.localPlayerInfo != null)
        {
            localDisease = CGameManager.localPlayerInfo.disease;
        }

        List<MPTechHistory> allTechEvolved = new List<MPTechHistory>();
        for (int i = 0; i < World.instance.diseases.Count; i++)
        {
            Debug.Log("----World.instance.diseases[" + i + "].techHistory.Count:" + World.instance.diseases[i].history.Count);
            for (int t = 0; t < World.instance.diseases[i].history.Count; t++)
            {
                TechHistory tech = World.instance.diseases[i].history[t] as TechHistory;
                if (tech != null)
                {
                    // playerId is the disease's index in World.instance.diseases; entries that are
                    // not TechHistory are skipped.
                    allTechEvolved.Add(new MPTechHistory { playerId = i, tech = tech });
                }
            }
        }

        Debug.Log("------allTechEvolved.Count:" + allTechEvolved.Count);

        // List.Sort is not stable, so techs from the same turn are not guaranteed to keep disease
        // order.
        allTechEvolved.Sort((a, b) =>
        {
            return a.tech.turn.CompareTo(b.tech.turn);
        });

        // Rebuilds only when a local disease exists and the count changed since the last rebuild.
        if (localDisease != null && currentHistories != allTechEvolved.Count)
        {
            bool shouldAddOrRemove = false;

            for (int i = 0; i < allTechEvolved.Count; i++)
            {
                MPEvolutionHistory panel;

                if (i >= panelList.Count)
                {
                    panel = NGUITools.AddChild(contentGrid.gameObject, contentPrefab.gameObject).GetComponent<MPEvolutionHistory>();
                    panel.transform.localPosition += Vector3.up * i * height;
                    panel.name = i.ToString("D6") + ".Line";
                    panelList.Add(panel);
                    shouldAddOrRemove = true;
                }
                else
                {
                    panel = panelList[i];
                    if (!panel.gameObject.activeSelf)
                    {
                        panel.gameObject.SetActive(true);
                        shouldAddOrRemove = true;
                    }
                }

                // Each row gets the local disease, the entry's disease index and its tech.
                panel.SetTech(localDisease, allTechEvolved[i].playerId, allTechEvolved[i].tech, true);
            }

            // make sure list has at least 5 elements
            for (int i = allTechEvolved.Count; i < 5; i++)
            {
                MPEvolutionHistory panel;

                if (i >= panelList.Count)
                {
                    panel = NGUITools.AddChild(contentGrid.gameObject, contentPrefab.gameObject).GetComponent<MPEvolutionHistory>();
                    panel.transform.localPosition += Vector3.up * i * height;
                    panel.name = i.ToString("D6") + ".Line";
                    panelList.Add(panel);
                    panel.SetEmpty(localDisease);
                    shouldAddOrRemove = true;
                }
                else
                {
                    panel = panelList[i];
                    if (!panel.gameObject.activeSelf)
                    {
                        panel.gameObject.SetActive(true);
                        shouldAddOrRemove = true;
                    }

                    // if will not update from SetTech because it's empty, reset it was empty
                    panel.SetEmpty(localDisease);
                }
            }

            // Hides rows past max(5, count). With 3 techs and 8 pooled rows, rows 0-2 show techs,
            // rows 3-4 are empty and rows 5-7 are hidden.
            for(int i = Mathf.Max(5, allTechEvolved.Count); i < panelList.Count; i++)
            {
                panelList[i].gameObject.SetActive(false);
            }

            // Hidden rows reactivated or new rows added change the layout, so only then is the
            // grid laid out again and the drag panel scrolled back.
            if (shouldAddOrRemove)
            {
                contentGrid.Reposition();
                dragPanel.ResetPosition();
            }

            currentHistories = localDisease.techEvolved.Count;
        }
    }

    /// <summary>
    /// Pairs a tech history entry with the index of the disease it came from.
    /// </summary>
    private struct MPTechHistory
    {
        public int playerId;
        public TechHistory tech;
    }
}
