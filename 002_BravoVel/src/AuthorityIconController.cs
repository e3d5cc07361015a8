/*
 * Shows exactly one of four badges for a difficulty number, then fires the Rotate trigger on the
 * Animator cached in Awake, so updates must come after Awake.
 */
using UnityEngine;

public class AuthorityIconController : MonoBehaviour {



    public GameObject CasualBadge;
    public GameObject NormalBadge;
    public GameObject BrutalBadge;
    public GameObject MegaBrutalBadge;

    private Animator animator;

    public void Awake() {
        this.animator = this.GetComponent<Animator>();
    }

    public void UpdateSelectedDifficulty(int diffculty) {
        // Values wrap by four, so 5 shows Normal; Abs folds negatives, so -1 also shows Normal.
        this.CasualBadge.SetActive(Mathf.Abs(diffculty % 4) == 0);
        this.NormalBadge.SetActive(Mathf.Abs(diffculty % 4) == 1);
        this.BrutalBadge.SetActive(Mathf.Abs(diffculty % 4) == 2);
        this.MegaBrutalBadge.SetActive(Mathf.Abs(diffculty % 4) == 3);

        this.animator.SetTrigger("Rotate");
    }

}
