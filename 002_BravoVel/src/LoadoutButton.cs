using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One loadout offered for an outbreak mission: its name, start country and stacked bonuses, one
/// per line. Clicking it reports the loadout's index.
/// </summary>
public class LoadoutButton : MonoBehaviour
{
    public UIButton button;
    public UILabel loadoutTitle;
    public UILabel loadoutCountry;
    public UILabel loadoutText;

    public Action<int> OnClick;

    private int loadoutIndex;

    public void Setup(LoadoutOption option, int index)
    {
        loadoutIndex = index;
        loadoutTitle.text = CLocalisationManager.GetText(option.name);
        if (loadoutCountry != null)
        {
            loadoutCountry.text = option.country != null ? CLocalisationManager.GetText(option.country.name) : string.Empty;
        }

        // VisuallyStack gives each line's text followed by its negative flag; the sign is already
        // in the text, so only the text lines are shown.
        List<string> stacked = LoadoutType.VisuallyStack(new List<LoadoutType>(option.loadoutTypes ?? new List<LoadoutType>()));
        List<string> lines = new List<string>();
        for (int i = 0; i < stacked.Count; i += 2)
        {
            lines.Add(stacked[i]);
        }
        loadoutText.text = string.Join("\n", lines.ToArray());

        EventDelegate.Set(button.onClick, Click);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Click()
    {
        if (OnClick != null)
        {
            OnClick(loadoutIndex);
        }
    }
}
