/*
 * Builds the credits list once, during Initialise, by cloning header, text and spacer prefabs into
 * a table in a fixed order, then repositions the table. Each entry is either a localisation key,
 * translated by the label, or a literal string passed with autoTranslated false. Activating the
 * screen puts the scroll bar back to 0.
 */
using UnityEngine;

public class CMainCreditsSubScreen : CMainSubScreen 
{
	public UITable creditsTable;
	public UILabelAutotranslate h1Element;
	public UILabelAutotranslate h2Element;
	public UILabelAutotranslate textElement;
	public UISprite spacer;
	public UIScrollBar scrollBar;

	public override void Initialise()
	{
		base.Initialise();
        // Each section follows one pattern: a header (h1 for groups, h2 for roles), its entries,
        // then a spacer. The order of these calls is the on-screen order.
        AddText(h1Element, "FE_Credits_Title_Plague_Inc_Evolved_Title");
        AddText(textElement, "FE_Credits_Title_Plague_Inc_Evolved_Entry_1");
		AddSpacer();

        AddText(h1Element, "FE_Credits_Title_Elvotix_Creations");
		AddSpacer();

        AddText(h2Element, "FE_Credits_Elvotix_Entry_1_Job");
		AddText(textElement, "Alan Brook", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Elvotix_Entry_2_Job");
		AddText(textElement, "Pavel Lund", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Elvotix_Entry_3_Job");
		AddText(textElement, "Nina Farrow", false);
		AddSpacer();

        // This header is translated here rather than by the label. Its %s placeholder is replaced
        // with an empty string, and false stops the label translating it again.
        AddText(h2Element, CLocalisationManager.GetText("Additional Team: %s").Replace("%s", ""), false);
		AddText(textElement, "Carl Ashby, Neil Penrose, Ruth Calder, Oscar Hale, Ivan Doyle, Leo Fenwick, Rosa Tindall, Ian Crowe, Eric Sayer, Lena Marsh, Owen Keel, Hugo Barrow, Kurt Ridley, Noel Garside, Ada Quill, Rex Hollis, Glen Pryor, Ivy Stroud", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Elvotix_Thanks_Title");
        // Only the closing phrase of this line is localised; it is appended to the literal names.
        AddText(textElement, "B & D Brook, L. Ferris, M. Oakes, J. Tarrant, E. Blythe, S. Corbin, H Dunmore, G. Pell, F. de Wint, O. Rook, T. Yardley, Norronor, Ixrevio " + CLocalisationManager.GetText("and everyone else"), false);
		AddSpacer();

        AddText(h1Element, "FE_Credits_Title_BravoVel");
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Design_Production_Title");
		AddText(textElement, "Victor Amberley", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Production_Title");
		AddText(textElement, "Helen Amberley, Colin Kettle, Basil Welby, Clive Colville, Derek Pargeter", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Lead_Programmer_Title");
		AddText(textElement, "Felix Ormsby, Gavin Thornby", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Network_Programmer_Title");
		AddText(textElement, "Irene Halloway, Philip Fairley", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Programmer_Title");
		AddText(textElement, "Joan Brisco, Keith 'Night Owl' Danvers, Ravi Okoro, Lionel Treloar, Nigel Lydgate, Rupert Mardle, Diego Serrano, Simon Gresley", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Design_Title");
		AddText(textElement, "Walter Danvers, Wesley Ellery", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Lead_Artist_Title");
		AddText(textElement, "Tobias Quarrie", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_3D_Art_Title");
		AddText(textElement, "Gordon Hesketh", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Artists_Title");
		AddText(textElement, "Milo Dekker, Clara Stamm, Anton Nowicki, Roger Ingram, Stanley Frayne, Edith Hadley, Miles Ormond, Bruno Pennock, Greta Kemble-Ash", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Additional_Art_Design_Title");
		AddText(textElement, "Howard Gresley, Frank R Bramley, Ralph Wickham", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Additional_Photo_Art_Title");
		AddText(textElement, "Gilbert Trevitt", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Testing_Title");
		AddText(textElement, "Arnold Aldous, Dennis Marr, Vernon Sutcliffe, Harold Benning, Melody Kohlmann, Omar Raine, Fergus Tuckett, Percy Fenby, Elias Abbott, Norman Lisle", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Production_Support_Title");
		AddText(textElement, "Ingrid Denholm, Cyril Shore", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Ixrevio_Thanks_To_Title");
		AddText(textElement, "W. & E. Nettles, Y. Thornby, P. Moretta, C. Pryce, K. Ludlow, L. Selby, M. O'Keefe, U. Rook and A. Aldous.", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Title_Sound_Title");
		AddText(textElement, "Lucian Varga, Reuben Sorel", false);
		AddSpacer();

        AddText(h2Element, "FE_Credits_Elvotix_Entry_Translators_Title");
        // Translator names come from a localisation key, so the label translates this entry like
        // the headers.
        AddText(textElement, "FE_Credits_Elvotix_Entry_Translators_Text");
		AddSpacer();

		// Lays out all the children instantiated above, once every one has been added.
		creditsTable.Reposition();
		// Starting scroll value; SetActive sets it to 0 each time the screen is shown.
		scrollBar.value = 0.1f;
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		// Every activation starts the list from scroll position 0.
		if(b)
			scrollBar.value = 0;
	}

	void AddSpacer()
	{
		// Clones the spacer as a child of the table so it takes part in the table layout.
		Instantiate(spacer, creditsTable.transform);
	}

	/// <summary>
	/// header is the prefab to clone. tag is a localisation key when autoTranslated is true,
	/// otherwise the literal text to show.
	/// </summary>
	void AddText(UILabelAutotranslate header, string tag, bool autoTranslated = true)
	{
		Instantiate(header, creditsTable.transform).SetInitialText(tag, autoTranslated);
	}
}
