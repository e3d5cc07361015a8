/*
 * Shows the current outbreak mission's map modifiers as a row of buttons and an info panel for
 * whichever one is selected. OnEnable fills the buttons with the non-hidden modifiers in mission
 * order and hides any spare buttons. Start wires each button and the background to OnSelectMod,
 * where a null argument clears the selection and a button selects it exclusively.
 */
using UnityEngine;
using System.Collections.Generic;

public class OutbreakModifiersUI : MonoBehaviour
{
    MapMod selectedMod;

    public OutbreakDiseaseModifierButton infoButton;
    public GameObject infoContainer;
    public UILabelAutotranslate modifierTitle;
    public UILabelAutotranslate modifierDescription;

    public OutbreakDiseaseModifierButton[] modifierButtons;

    public UIButton backgroundClick;

    void Start()
    {
        for(int i = 0; i < modifierButtons.Length; i++)
        {
            // Copies the button into a per-iteration local; the lambda would otherwise capture the
            // shared loop variable i and read its final value.
            OutbreakDiseaseModifierButton curButton = modifierButtons[i];
            EventDelegate.Set(modifierButtons[i].button.onClick, () => { OnSelectMod(curButton); });
        }

        infoContainer.SetActive(false);

        EventDelegate.Set(backgroundClick.onClick, DeselectMod);
    }

    void DeselectMod()
    {
        OnSelectMod(null);
    }

	public void OnSelectMod(OutbreakDiseaseModifierButton modifierButton)
    {
        if(modifierButton == null)
        {
            // Plays the click only if something was actually selected.
            if (selectedMod != null)
                CSoundManager.instance.PlaySFX("buttonclick");

            selectedMod = null;

            for (int i = 0; i < modifierButtons.Length; i++)
                modifierButtons[i].SetSelected(false);

            infoContainer.SetActive(false);

            return;
        }

        // Sound plays only when the selected modifier changes; clicking the current one again just
        // refreshes the panel.
        if (selectedMod != modifierButton.mod)
        {
            selectedMod = modifierButton.mod;
            CSoundManager.instance.PlaySFX("buttonclick");
        }

        modifierButton.SetSelected(true);

        for(int i = 0; i < modifierButtons.Length; i++)
        {
            if (modifierButtons[i] != modifierButton)
                modifierButtons[i].SetSelected(false);
        }

        infoContainer.SetActive(true);
        modifierTitle.SetInitialText(modifierButton.mod.GetTitle(), false);
        modifierDescription.SetInitialText(modifierButton.mod.GetInGameDescription(), false);
        infoButton.Setup(selectedMod);
    }

    public void OnEnable()
    {
        infoContainer.SetActive(false);
        // Outside an in-progress outbreak game with a mission, the buttons keep whatever they
        // showed before and only the info panel is hidden.
        if (CGameManager.IsOutbreakGame && CGameManager.game.CurrentGameState == IGame.GameState.InProgress && CGameManager.game.world.Mission != null)
        {
            List<MapMod> mods = CGameManager.game.world.Mission.mapmods;

            int setup = 0;
            for (int i = 0; i < mods.Count; i++)
            {
                if (!mods[i].display_hide)
                {
                    // Modifiers beyond the number of buttons are not shown.
                    if(setup < modifierButtons.Length)
                    {
                        modifierButtons[setup].Setup(mods[i]);
                        setup++;
                    }
                }
                    
            }

            for(; setup < modifierButtons.Length; setup++)
            {
                modifierButtons[setup].Hide();
            }
        }
    }
}
