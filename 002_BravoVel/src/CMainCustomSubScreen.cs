/*
 * Browses custom scenarios in a paged table. Each change of tab, search, filter or page bumps a
 * query counter and refills the table from one of three sources: the scenario server, the player's
 * workshop subscriptions looked up on that server, or the local download cache. Answers that
 * arrive after a newer query has started are dropped by comparing that counter. ShowRows rebuilds
 * the rows, range labels and paging buttons, then selects the first row, which decides which
 * action buttons show. Play either loads a cached scenario directly or downloads it first, and
 * votes go to the server, which returns the new counts.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BravoVel.UGC;
using SimpleJSON;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The custom scenarios browser (New game > Custom). Its table shows a page of the scenarios the
/// scenario server holds (All, Featured, New files), of the workshop items the player subscribes
/// to, or of the scenarios already downloaded (Local files), narrowed by the search text, category
/// and language. The first row is selected; a click on another row selects it, a click on the
/// selected row plays it (downloaded into the cache first). More information shows the selected
/// scenario's details, where the player votes on it.
/// </summary>
public class CMainCustomSubScreen : CMainSubScreen
{
	public enum ETab { All, Featured, Subscribed, LocalFiles, New }

	[Header("Tabs")]
	public UIToggle allTabToggle;
	public UIToggle featuredTabToggle;
	public UIToggle subscribedTabToggle;
	public UIToggle localfilesTabToggle;
	public UIToggle newFilesTabToggle;
	public UIToggle settingsToggle;
	/// <summary>
	/// Group number given to every tab toggle so that only one tab is on at a time.
	/// </summary>
	public int tabToggleGroup = 17;

	[Header("Search")]
	public UIInput searchInputField;
	public UIButton clearSearchTextButton;
	public UIDropdownPopupList categoryDropdown;
	public UIDropdownPopupList languageTagDropdown;

	[Header("Table")]
	public UIButton navigationTablePreviousButton;
	public UIButton navigationTableNextButton;
	public UILabel fromTableCellValueLabel;
	public UILabel toTableCellValueLabel;
	public UILabel totalTableCellsValueLabel;
	public UIButton refreshTableButton;
	public UITable customScenarioTable;
	public UICustomScenarioTableElement tableElementTemplate;
	/// <summary>
	/// Rows per page; the page check, the range labels and the slice of local files all use it.
	/// </summary>
	public int pageSize = 10;

	[Header("Selected scenario")]
	public UIButton moreInformationButton;
	public UIButton showMoreFromAuthorButton;
	public UIButton subscribeButton;
	public UIButton unsubscribeButton;
	public UIButton useEditorTabButton;
	public UIButton reportBugButton;
	public UIScenarioDetails scenarioDetails;

	private ETab tab = ETab.All;
	private int currentPage = 1;
	private int totalResults;
	private string search;
	private string category;
	private string language;
	/// <summary>
	/// Incremented by every refresh. A coroutine or workshop callback whose captured number no
	/// longer matches discards its result.
	/// </summary>
	private int queryNumber;
	/// <summary>
	/// True while a download started by Play is running; Play ignores further calls until
	/// StartScenario clears it.
	/// </summary>
	private bool loading;
	/// <summary>
	/// Set while ShowDetails sets the vote toggles from code, so OnVoteToggle does not send those
	/// changes as new votes.
	/// </summary>
	private bool settingVote;
	private readonly List<UICustomScenarioTableElement> rows = new List<UICustomScenarioTableElement>();
	/// <summary>
	/// The player's vote per scenario id, as last returned by the server; ids that are missing read
	/// as 0, meaning no vote.
	/// </summary>
	private readonly Dictionary<long, int> votes = new Dictionary<long, int>();
	private UICustomScenarioTableElement selected;
	private SteamUGCHandler workshop;

	/// <summary>The scenario of the selected row, or null.</summary>
	public CustomScenarioMetadata SelectedScenario
	{
		get { return selected != null ? selected.metadata : null; }
	}

	public override void Initialise()
	{
		base.Initialise();
		workshop = new SteamUGCHandler();
		workshop.Initialise(CustomScenarioCache.GetDirectory());
		workshop.onUGCQueryError = error => Debug.Log("Workshop request failed: " + error);

		UIToggle[] tabs = { allTabToggle, featuredTabToggle, subscribedTabToggle, localfilesTabToggle, newFilesTabToggle };
		allTabToggle.value = true;
		for (int i = 0; i < tabs.Length; i++)
		{
			// Copy of the loop index for the closure; the toggle array must stay in ETab's order
			// for the cast to pick the right tab.
			ETab shown = (ETab)i;
			tabs[i].group = tabToggleGroup;
			EventDelegate.Set(tabs[i].onChange, () =>
			{
				// onChange also fires for the toggle being switched off, so only the toggle
				// turning on shows its tab.
				if (UIToggle.current.value)
				{
					ShowTab(shown);
				}
			});
		}
		EventDelegate.Set(settingsToggle.onChange, OnSettingsToggle);

		EventDelegate.Set(searchInputField.onSubmit, OnSearch);
		EventDelegate.Set(clearSearchTextButton.onClick, ClearSearch);
		categoryDropdown.AddListElements(null, CSCategoryTags.categoryTags);
		categoryDropdown.titleLabel.text = CSCategoryTags.categoryTags[0];
		EventDelegate.Set(categoryDropdown.onSelect, () =>
		{
			// The first category entry means no filter and is stored as null.
			category = UIDropdownPopupList.current.value == CSCategoryTags.categoryTags[0] ? null : UIDropdownPopupList.current.value;
			ShowTab(tab);
		});
		List<string> languages = new List<string> { CLocalisationManager.GetText("FE_Custom_All_Languages") };
		languages.AddRange(CLocalisationManager.GetLanguages());
		languageTagDropdown.AddListElements(null, languages);
		languageTagDropdown.titleLabel.text = languages[0];
		EventDelegate.Set(languageTagDropdown.onSelect, () =>
		{
			// The localised "all languages" entry comes first and is likewise stored as null.
			language = UIDropdownPopupList.current.value == languages[0] ? null : UIDropdownPopupList.current.value;
			ShowTab(tab);
		});

		// ShowPage itself rejects pages out of range, so these can pass any number.
		EventDelegate.Set(navigationTablePreviousButton.onClick, () => ShowPage(currentPage - 1));
		EventDelegate.Set(navigationTableNextButton.onClick, () => ShowPage(currentPage + 1));
		EventDelegate.Set(refreshTableButton.onClick, RefreshTable);

		EventDelegate.Set(moreInformationButton.onClick, () => ShowDetails(false));
		EventDelegate.Set(showMoreFromAuthorButton.onClick, ShowMoreFromAuthor);
		EventDelegate.Set(subscribeButton.onClick, Subscribe);
		EventDelegate.Set(unsubscribeButton.onClick, Unsubscribe);
		EventDelegate.Set(useEditorTabButton.onClick, () => ((CMainStartSubScreen)gameScreen.GetSubScreen("Main_Sub_Main")).ScenarioCreator());
		EventDelegate.Set(reportBugButton.onClick, ReportBug);

		scenarioDetails.Initialize();
		EventDelegate.Set(scenarioDetails.rateUpToggle.onChange, () => OnVoteToggle(scenarioDetails.rateUpToggle, 1));
		EventDelegate.Set(scenarioDetails.rateDownToggle.onChange, () => OnVoteToggle(scenarioDetails.rateDownToggle, -1));
		scenarioDetails.gameObject.SetActive(false);
		tableElementTemplate.gameObject.SetActive(false);
	}

	public override void SetActive(bool b)
	{
		base.SetActive(b);
		if (b)
		{
			RefreshTable();
		}
		else
		{
			scenarioDetails.gameObject.SetActive(false);
		}
	}

	private void ShowTab(ETab shown)
	{
		tab = shown;
		currentPage = 1;
		RefreshTable();
	}

	private void ShowPage(int page)
	{
		// A page is valid from 1 while its first row index stays below the total. With pageSize 10
		// and 25 results, page 3 starts at row 20 and is allowed, and page 4 starts at 30 and is
		// ignored. While totalResults is 0, every page is refused.
		if (page < 1 || (page - 1) * pageSize >= totalResults)
		{
			return;
		}
		currentPage = page;
		RefreshTable();
	}

	/// <summary>Loads the current page of the current tab into the table.</summary>
	public void RefreshTable()
	{
		// Taking a new number here makes every query still in flight stale.
		int query = ++queryNumber;
		scenarioDetails.gameObject.SetActive(false);
		switch (tab)
		{
		case ETab.LocalFiles:
			ShowLocalFiles();
			break;
		case ETab.Subscribed:
			// Workshop items the player subscribes to, then their details from the scenario server.
			workshop.onUGCSteamDetailsQueryCompleted = (ids, titles, descriptions, ups, downs, scores, subscribed, total) =>
			{
				if (query != queryNumber)
				{
					return;
				}
				if (ids.Length == 0)
				{
					ShowRows(new List<CustomScenarioMetadata>(), 0);
					return;
				}
				// The subscribed ids go to the server as a fixed list, which is paged there with
				// currentPage and pageSize.
				StartCoroutine(QueryCo(query, CustomScenarioClient.MakeFixedListRequest(currentPage, pageSize, ids.Select(id => (long)id))));
			};
			// The callback is assigned before the query starts. A null search is passed as an
			// empty string.
			workshop.QueryFilteredUGCContent(EUserUGCList.k_EUserUGCList_Subscribed, EUserUGCListSortOrder.k_EUserUGCListSortOrder_SubscriptionDateDesc, search ?? "", null, 1);
			break;
		default:
			CustomScenarioBrowserMode mode = tab == ETab.Featured ? CustomScenarioBrowserMode.Featured : tab == ETab.New ? CustomScenarioBrowserMode.New : CustomScenarioBrowserMode.All;
			StartCoroutine(QueryCo(query, CustomScenarioClient.MakeQueryRequest(mode, currentPage, pageSize, search, category, language)));
			break;
		}
	}

	private IEnumerator QueryCo(int query, UnityWebRequest request)
	{
		yield return request.SendWebRequest();
		// A stale answer is dropped without touching the table.
		if (query != queryNumber)
		{
			yield break;
		}
		List<CustomScenarioMetadata> found = new List<CustomScenarioMetadata>();
		int total = 0;
		if (string.IsNullOrEmpty(request.error))
		{
			JSONNode json = JSON.Parse(request.downloadHandler.text);
			JSONArray list = json["scenarios"].AsArray;
			for (int i = 0; i < list.Count; i++)
			{
				found.Add(CustomScenarioMetadata.FromJson(list[i]));
			}
			// The server's overall total, not the size of this page, drives the paging buttons and
			// labels.
			total = json["total"].AsInt;
		}
		else
		{
			// On failure the table is emptied and the total shown is 0.
			Debug.LogError("Custom scenario query failed: " + request.error);
		}
		ShowRows(found, total);
	}

	/// <summary>The scenarios in the download cache, read from their scenario.txt.</summary>
	private void ShowLocalFiles()
	{
		List<CustomScenarioMetadata> local = new List<CustomScenarioMetadata>();
		// Ids are sorted so the pages of local files stay stable. Folders without scenario.txt are
		// skipped and do not count toward the total.
		foreach (long id in CustomScenarioCache.GetCachedIDs().OrderBy(i => i))
		{
			string file = Path.Combine(CustomScenarioCache.GetPath(id), "scenario.txt");
			if (!File.Exists(file))
			{
				continue;
			}
			ScenarioInformation info = DataImporter.ImportScenarioInformation(File.ReadAllText(file));
			// Local entries carry no author and no tags, so the author button stays hidden for
			// them.
			local.Add(new CustomScenarioMetadata { Id = id, Title = info.scenTitle, Description = info.scenDescription, Author = "", Tags = new string[0] });
		}
		int total = local.Count;
		// For example, page 2 with pageSize 10 shows entries 11 to 20 of the sorted list.
		ShowRows(local.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList(), total);
	}

	private void ShowRows(List<CustomScenarioMetadata> scenarios, int total)
	{
		foreach (UICustomScenarioTableElement old in rows)
		{
			old.gameObject.SetActive(false);
			// Rows are deactivated at once, so they leave the table this frame even though Destroy
			// removes them only later.
			Destroy(old.gameObject);
		}
		rows.Clear();
		for (int i = 0; i < scenarios.Count; i++)
		{
			GameObject go = NGUITools.AddChild(customScenarioTable.gameObject, tableElementTemplate.gameObject);
			// The zero-padded prefix keeps the names in row order when sorted, e.g. "003.Scenario
			// 42".
			go.name = i.ToString("D3") + ".Scenario " + scenarios[i].Id;
			go.SetActive(true);
			UICustomScenarioTableElement row = go.GetComponent<UICustomScenarioTableElement>();
			row.SetScenario(scenarios[i], this);
			rows.Add(row);
		}
		customScenarioTable.repositionNow = true;
		totalResults = total;
		// Example: page 2 with pageSize 10, 4 rows and a total of 14 shows 11 to 14. An empty page
		// shows 0 to 0.
		int from = scenarios.Count == 0 ? 0 : (currentPage - 1) * pageSize + 1;
		fromTableCellValueLabel.text = from.ToString();
		toTableCellValueLabel.text = (scenarios.Count == 0 ? 0 : from + scenarios.Count - 1).ToString();
		totalTableCellsValueLabel.text = total.ToString();
		navigationTablePreviousButton.gameObject.SetActive(currentPage > 1);
		// Next shows while results remain past this page. With 14 results, page 1 (10 < 14) has
		// Next and page 2 (20) does not.
		navigationTableNextButton.gameObject.SetActive(currentPage * pageSize < total);
		// After every load the first row is selected, or nothing when the page is empty.
		Select(rows.Count > 0 ? rows[0] : null);
		Accessibility.AccessibilityMgr.OnTabSwitched(this);
	}

	private void Select(UICustomScenarioTableElement row)
	{
		selected = row;
		bool any = row != null;
		// The workshop is asked about the subscription each time, so the buttons follow the
		// current state.
		bool subscribed = any && workshop.IsItemSubscribed((ulong)row.metadata.Id);
		moreInformationButton.gameObject.SetActive(any);
		showMoreFromAuthorButton.gameObject.SetActive(any && !string.IsNullOrEmpty(row.metadata.Author));
		// Local files can't be subscribed to or reported, so those buttons hide on that tab.
		subscribeButton.gameObject.SetActive(any && tab != ETab.LocalFiles && !subscribed);
		unsubscribeButton.gameObject.SetActive(any && subscribed);
		reportBugButton.gameObject.SetActive(any && tab != ETab.LocalFiles);
	}

	/// <summary>A click on a row selects it; a click on the selected row plays its scenario.</summary>
	public void OnRowClick(UICustomScenarioTableElement row)
	{
		// Only a click on the row that is already selected plays; any other click just selects.
		if (row != selected)
		{
			Select(row);
			return;
		}
		Play(row.metadata);
	}

	/// <summary>Starts a game of the scenario: from the cache for a local file, otherwise downloaded
	/// (or updated) into the cache first.</summary>
	public void Play(CustomScenarioMetadata scenario)
	{
		if (loading)
		{
			return;
		}
		if (tab == ETab.LocalFiles)
		{
			// A local scenario loads straight from its cache folder, and the cache id is written
			// back as the scenario's id.
			Scenario local = Scenario.LoadScenario(scenario.Id.ToString(), false, true, CustomScenarioCache.GetPath(scenario.Id));
			if (local != null)
			{
				local.scenarioInformation.id = scenario.Id.ToString();
			}
			StartScenario(local);
			return;
		}
		loading = true;
		// The download runs as a coroutine on the UI manager rather than on this screen;
		// StartScenario treats a null scenario as a failed download.
		CUIManager.instance.StartCoroutine(CustomScenarioCache.Load(scenario.Id, StartScenario));
	}

	private void StartScenario(Scenario scenario)
	{
		loading = false;
		if (scenario == null)
		{
			CUIManager.instance.redConfirmOverlay.ShowLocalised("FE_Custom_Download_Error_Title", "FE_Custom_Download_Error_Text", null, "OK");
			return;
		}
		CUIManager.instance.SaveBreadcrumbCurrent();
		CGameManager.gameType = IGame.GameType.Custom;
		// Custom games always start here with the BACTERIA disease type.
		CGameManager.CreateGame(scenario, Disease.EDiseaseType.BACTERIA);
	}

	private void OnSearch()
	{
		search = searchInputField.value.Trim();
		// A search from the Local files or Subscribed tab moves to All; other tabs search in
		// place. Every search restarts at page 1.
		ShowTab(tab == ETab.LocalFiles || tab == ETab.Subscribed ? ETab.All : tab);
	}

	private void ClearSearch()
	{
		searchInputField.value = "";
		search = null;
		ShowTab(tab);
	}

	private void ShowMoreFromAuthor()
	{
		if (SelectedScenario == null)
		{
			return;
		}
		// Fills the search box with the author's name and searches for it on the All tab.
		searchInputField.value = SelectedScenario.Author;
		search = SelectedScenario.Author;
		// Switching the toggle on shows the tab; an All tab already on is shown again.
		if (allTabToggle.value)
		{
			ShowTab(ETab.All);
		}
		else
		{
			allTabToggle.value = true;
		}
	}

	private void OnSettingsToggle()
	{
		if (!settingsToggle.value)
		{
			return;
		}
		// The settings toggle acts as a button: it is switched back off at once and opens the
		// details on the tags tab.
		settingsToggle.value = false;
		ShowDetails(true);
	}

	/// <summary>Shows the selected scenario's details (its tags when tags is set) and reads them out.</summary>
	public void ShowDetails(bool tags)
	{
		CustomScenarioMetadata scenario = SelectedScenario;
		if (scenario == null)
		{
			return;
		}
		scenarioDetails.gameObject.SetActive(true);
		scenarioDetails.SetState(false);
		scenarioDetails.SetScenarioDetails(scenario, null);
		scenarioDetails.SetAuthorName(scenario.Author);
		scenarioDetails.SetSubscribed(workshop.IsItemSubscribed((ulong)scenario.Id));
		int vote;
		votes.TryGetValue(scenario.Id, out vote);
		// SetVote changes the rate toggles, whose onChange would otherwise send the stored vote
		// again.
		settingVote = true;
		scenarioDetails.SetVote(vote);
		settingVote = false;

		string body;
		if (tags)
		{
			// Switches the panel to its tags tab by sending it a click, then reads every label of
			// the category and language tag tables.
			scenarioDetails.showTagsTabButton.SendMessage("OnClick");
			List<string> shown = new List<string>();
			foreach (UITable table in new[] { scenarioDetails.categoryTagsSubTable, scenarioDetails.languageTagsSubTable })
			{
				foreach (UILabel label in table.GetComponentsInChildren<UILabel>())
				{
					shown.Add(label.text);
				}
			}
			body = string.Format(CLocalisationManager.GetText("FE_Custom_Tags"), string.Join(", ", shown));
		}
		else
		{
			// The spoken text reuses the panel's author, date and description labels and adds the
			// player's own vote when there is one.
			body = string.Format(CLocalisationManager.GetText("FE_Custom_Details"), scenarioDetails.authorNameLabel.text, scenarioDetails.dateLabel.text,
				scenarioDetails.scenarioDescriptionLabel.text, scenario.VoteUps, scenario.VoteDowns);
			if (vote != 0)
			{
				body += " " + CLocalisationManager.GetText(vote > 0 ? "FE_Custom_Voted_Up" : "FE_Custom_Voted_Down");
			}
		}
		Accessibility.AccessibilityMgr.OnPopupMessage(scenarioDetails, scenarioDetails.scenarioNameTitleLabel.text, body);
	}

	private void OnVoteToggle(UIToggle toggle, int vote)
	{
		// Ignores toggles switched off and changes made by ShowDetails itself.
		if (settingVote || !toggle.value || SelectedScenario == null)
		{
			return;
		}
		StartCoroutine(VoteCo(SelectedScenario, vote));
	}

	/// <summary>Sends the vote; the server's answer holds the scenario's new vote counts.</summary>
	private IEnumerator VoteCo(CustomScenarioMetadata scenario, int vote)
	{
		UnityWebRequest request = CustomScenarioClient.MakeVoteRequest(scenario.Id, vote);
		yield return request.SendWebRequest();
		if (!string.IsNullOrEmpty(request.error))
		{
			Debug.LogError("Vote failed: " + request.error);
			yield break;
		}
		JSONNode json = JSON.Parse(request.downloadHandler.text);
		// The answer replaces the stored vote and the scenario's counts and score. If the scenario
		// is still selected, its row and the details are redrawn.
		votes[scenario.Id] = json["vote"].AsInt;
		scenario.VoteUps = json["voteUps"].AsInt;
		scenario.VoteDowns = json["voteDowns"].AsInt;
		scenario.Score = json["score"].AsFloat;
		if (selected != null && selected.metadata == scenario)
		{
			selected.SetScenario(scenario, this);
			ShowDetails(false);
		}
	}

	private void Subscribe()
	{
		if (SelectedScenario != null)
		{
			// Once the workshop confirms, the details panel and the action buttons are refreshed
			// for the new subscription state; Unsubscribe does the same.
			workshop.SubscribeUGC((ulong)SelectedScenario.Id, id => { scenarioDetails.SetSubscribed(true); Select(selected); });
		}
	}

	private void Unsubscribe()
	{
		if (SelectedScenario != null)
		{
			workshop.UnsubscribeUGC((ulong)SelectedScenario.Id, id => { scenarioDetails.SetSubscribed(false); Select(selected); });
		}
	}

	private void ReportBug()
	{
		if (SelectedScenario == null)
		{
			return;
		}
		CScenarioReportSubScreen report = (CScenarioReportSubScreen)gameScreen.GetSubScreen("Menu_Sub_ScenarioReport");
		report.SetInformation(new ScenarioInformation { id = SelectedScenario.Id.ToString(), scenTitle = SelectedScenario.Title });
		CUIManager.instance.SaveBreadcrumbCurrent();
		CUIManager.instance.SetSubScreen(report);
	}
}
