/*
 * Shows the title and description labels for one tech type and hides the labels of every other
 * entry in the inspector-filled array.
 */
using UnityEngine;
using System;

public class CDiseaseTechOverviewSubScreen : IGameSubScreen {

	[Serializable]
	public class TechOverview {
		public Technology.ETechType techType;
		public UILabel titleLabel;
		public UILabel descriptionLabel;
	}
	
	public TechOverview[] techOverview;
	
	public void SetTechType(Technology.ETechType techType) {
		// If no entry matches, all labels are hidden. Duplicate entries of the matched type are
		// all shown.
		for(int i = 0; i < techOverview.Length; i++) {
			if(techOverview[i].techType == techType) {
				NGUITools.SetActive(techOverview[i].titleLabel.gameObject, true);
				NGUITools.SetActive(techOverview[i].descriptionLabel.gameObject, true);
			} else {
				NGUITools.SetActive(techOverview[i].titleLabel.gameObject, false);
				NGUITools.SetActive(techOverview[i].descriptionLabel.gameObject, false);
			}
		}
	}
}
