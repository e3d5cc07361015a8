using UnityEngine;

/// <summary>
/// The multiplayer lobby's disease editor. Its state is the slot being edited: the disease or one of
/// the three genes.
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

    public void UpdateState(EState newState)
    {
        state = newState;
    }
}
