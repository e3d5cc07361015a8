using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The multiplayer lobby's disease editor, shown over the lobby: the player picks the disease type
/// and up to three genes. Its state is the slot being edited: the disease or one of the three genes.
/// </summary>
public class LobbyPlagueEditorUI : MonoBehaviour
{
    public enum EState
    {
        NONE,
        DISEASE,
        GENE1,
        GENE2,
        GENE3
    }

    public EState state { get; private set; } = EState.DISEASE;

    /// <summary>Whether the editor is showing.</summary>
    public bool isActive;

    /// <summary>The lobby's game type, whose unlocks the choices follow.</summary>
    public IGame.GameType gameType = IGame.GameType.VersusMP;

    public List<Disease.EDiseaseType> availableDiseaseTypes = new List<Disease.EDiseaseType>(CGameManager.DiseaseUnlockOrder);

    /// <summary>The genes of the classic game, read when the editor first shows, after the empty choice.</summary>
    public List<Gene> availableGenes = new List<Gene>();

    public Disease.EDiseaseType insertedDiseaseType { get; private set; } = IPlayerInfo.DefaultMPDiseases[0];

    /// <summary>The three gene slots; an empty slot holds null or the empty choice.</summary>
    public Gene[] insertedGenes = new Gene[3];

    public void UpdateState(EState newState)
    {
        state = newState;
    }

    public void SetActive(bool b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
        if (b && availableGenes.Count == 0)
        {
            availableGenes = (DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt")) ?? new List<Gene>()).FindAll(g => g.GetGameType() == IGame.GameType.Classic);
            availableGenes.Insert(0, new Gene { id = Gene.ID_EMPTY });
        }
        isActive = b;
        gameObject.SetActive(b);
    }

    public void OnDiseaseConfirmed(Disease.EDiseaseType type)
    {
        insertedDiseaseType = type;
    }

    public void OnGeneConfirmed(int slot, Gene gene)
    {
        insertedGenes[slot] = gene;
    }
}
