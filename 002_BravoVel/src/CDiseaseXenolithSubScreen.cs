/*
 * Shows one xenolith image chosen by the petri dish tier and hides the rest.
 */
using UnityEngine;

public class CDiseaseXenolithSubScreen : CDiseaseBodySubScreen {

	public GameObject[] xenolithImages;
	
	public override void Setup() {
		base.Setup();	

		for(int i = 0; i < xenolithImages.Length; i++) {
			xenolithImages[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// Evolving does nothing here; the image changes only on Refresh.
	/// </summary>
	public override void EvolveTech( Disease d, Technology tech, bool devolve, int cost ) {
		
	}
	
	public override void Refresh() {
		// A 1-based tier maps to the index, so tier 3 shows image 2. A tier outside the array
		// hides all images.
		int stage = CGameManager.localPlayerInfo.disease.GetPetridishTier() - 1;
		for(int i = 0; i < xenolithImages.Length; i++) {
			xenolithImages[i].SetActive(i == stage);
		}
	}
}
