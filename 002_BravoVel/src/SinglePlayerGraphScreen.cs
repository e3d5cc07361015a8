/*
 * Drives the single-player statistics screen. On first activation it builds a set of named graphs
 * through graphRenderer, using one layout in cure mode (isCure) and another otherwise, and records
 * in GraphToggles which UI toggles belong to each graph. Each activation or exclusive selection
 * then calls RefreshData, which hands the local player's disease and the SinglePlayerGraphUpdate
 * callback to the renderer. That callback reads the game's per-turn history, turns it into arrays
 * and pushes them into the graphs by name. The toggle handlers show or hide whole graphs or single
 * series, so graph and series name strings must match across InitSinglePlayerGraphs, ToggleDataset
 * and SinglePlayerGraphUpdate.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class SinglePlayerGraphScreen : BaseGraphScreen
{
    /// <summary>
    /// Registered under "Ape Population" in the non-cure layout and passed to SetWholeGraphVisible
    /// by the population handlers.
    /// </summary>
    [Header("Ape-specific Toggles"), SerializeField,]
    protected UIToggle[] apePopulationToggles;
    [SerializeField,]
    protected GameObject apeToggleContainer;
    [SerializeField,]
    protected PanelSizeToggle apePopulationToggle;

    /// <summary>
    /// Used only in cure mode: authorityToggles drive the "Authority" graph and lockdownToggles the
    /// "Lockdown" graph.
    /// </summary>
    [Header("Cure--specific Toggles"), SerializeField,]
    protected UIToggle[] authorityToggles;
    [SerializeField,]
    protected UIToggle[] lockdownToggles;
    /// <summary>
    /// Both group toggles are null-checked in SetGraphExclusive, so a scene may leave them
    /// unassigned.
    /// </summary>
    [SerializeField,]
    protected PanelSizeToggle lockdownGroupToggle;
    [SerializeField,]
    protected PanelSizeToggle authorityGroupToggle;

    protected bool showPopulation;
    protected bool showApePopulation;

    /// <summary>
    /// Set once DoLazyGraphInit has built the graphs; Setup clears it so the next activation builds
    /// them again.
    /// </summary>
    protected bool graphsInitialised;

    /// <summary>
    /// Selects the cure layout throughout: which graphs exist, how toggle names map to series, and
    /// how history values are scaled.
    /// </summary>
    public bool isCure;

    /// <summary>
    /// Clears the rendered graphs and the init flag; the graphs are rebuilt lazily on the next
    /// SetActive(true) or SetGraphExclusive, not here.
    /// </summary>
    public override void Setup()
    {
        this.graphsInitialised = false;
        ResetGraphs();
    }

    public override void SetActive(bool b)
    {
        base.SetActive(b);

        // The graphs are built before the first refresh so the refresh callback has named graphs
        // to fill.
        if (b)
        {
            DoLazyGraphInit();
            RefreshData();
        }
    }

    protected override void ResetGraphs()
    {
        this.graphRenderer.ResetGraphs();
    }

    /// <summary>
    /// Shows only the named graph's series: every toggle is switched off, then that graph's toggles
    /// are switched on. graph must be a key that InitSinglePlayerGraphs registered for the current
    /// mode, e.g. "Vaccine" only in cure mode and "Cure" only outside it, or the GraphToggles
    /// lookup throws.
    /// </summary>
    public virtual void SetGraphExclusive(string graph)
    {
        DoLazyGraphInit();
        SetTogglesState(this.toggleButtons, false);
        SetTogglesState(this.GraphToggles[graph], true);

        // All collapsible groups are opened so the chosen toggles can be seen; the optional groups
        // are checked for assignment first.
        this.apePopulationToggle.SetOpen(true);
        this.populationToggle.SetOpen(true);
        this.diseaseToggle.SetOpen(true);
        this.cureToggle.SetOpen(true);

        if (this.lockdownGroupToggle)
        {
            this.lockdownGroupToggle.SetOpen(true);
        }
        if (this.authorityGroupToggle)
        {
            this.authorityGroupToggle.SetOpen(true);
        }
        if (this.xenolithToggleSet)
        {
            this.xenolithToggleSet.SetOpen(true);
        }

        // Population, Lockdown and Xenolith have whole-graph visibility, and each is shown only
        // when it is the selected graph; selecting "Disease", for example, hides all three.
        SetWholeGraphVisible("Population", graph == "Population", this.populationToggles);
        SetWholeGraphVisible("Lockdown", graph == "Lockdown", this.lockdownToggles);

        // The Xenolith graph exists only when xenolith toggles are set up, matching the guard in
        // InitSinglePlayerGraphs.
        if (this.xenolithToggles != null && this.xenolithToggles.Length != 0)
        {
            SetWholeGraphVisible("Xenolith", graph == "Xenolith", this.xenolithToggles);
        }

        RefreshData();
    }

    /// <summary>
    /// Called from a toggle's event. The toggle's GameObject name selects the series in
    /// ToggleDataset, and the series is hidden when the toggle is off.
    /// </summary>
    public void OnGraphToggle()
    {
        ToggleDataset(UIToggle.current.name, !UIToggle.current.value);
    }

    /// <summary>
    /// Population and Ape Population are shown mutually exclusively. In cure mode, turning
    /// Population on also hides Lockdown, while turning it off leaves Lockdown as it was.
    /// </summary>
    public void TogglePopulation()
    {
        bool b = UIToggle.current.value;
        SetWholeGraphVisible("Population", b, this.populationToggles);
        SetWholeGraphVisible("Ape Population", !b, this.apePopulationToggles);

        if (this.isCure)
        {
            if (b)
            {
                SetWholeGraphVisible("Lockdown", !b, this.lockdownToggles);
            }
        }
    }

    public void ToggleXenolith()
    {
        bool b = UIToggle.current.value;
        SetWholeGraphVisible("Xenolith", b, this.xenolithToggles);
    }

    /// <summary>
    /// Acts only in cure mode. Turning Lockdown on hides both population graphs; turning it off
    /// only hides Lockdown and does not bring the others back.
    /// </summary>
    public void ToggleLockdownPopulation()
    {
        if (this.isCure)
        {
            bool b = UIToggle.current.value;
            if (b)
            {
                SetWholeGraphVisible("Population", !b, this.populationToggles);
                SetWholeGraphVisible("Ape Population", !b, this.apePopulationToggles);
            }
            SetWholeGraphVisible("Lockdown", b, this.lockdownToggles);
        }
    }

    /// <summary>
    /// Mirror of TogglePopulation without the lockdown branch: this handler never leaves the ape
    /// and human population graphs both shown.
    /// </summary>
    public void ToggleApePopulation()
    {
        bool b = UIToggle.current.value;
        SetWholeGraphVisible("Ape Population", b, this.apePopulationToggles);
        SetWholeGraphVisible("Population", !b, this.populationToggles);
    }

    /// <summary>
    /// The group handlers set every active toggle in the group to the clicked toggle's value, and
    /// each toggle in turn shows or hides its own series.
    /// </summary>
    public void ToggleDisease()
    {
        SetTogglesState(this.diseaseToggles, UIToggle.current.value);
    }

    public void ToggleCure()
    {
        SetTogglesState(this.cureToggles, UIToggle.current.value);
    }

    public void ToggleAuthority()
    {
        SetTogglesState(this.authorityToggles, UIToggle.current.value);
    }

    /// <summary>
    /// Builds the graphs at most once per Setup cycle. Each time they are built, the root elements
    /// are hidden in a multiplayer game and shown otherwise.
    /// </summary>
    protected virtual void DoLazyGraphInit()
    {
        if (!this.graphsInitialised)
        {
            InitSinglePlayerGraphs();
            foreach (GameObject go in this.rootElements)
            {
                go.SetActive(!CGameManager.IsMultiplayerGame);
            }
            this.graphsInitialised = true;
        }
    }

    /// <summary>
    /// Reads the local player's disease and shows only the toggle groups its type needs: zombie
    /// toggles for NECROA, and ape toggles plus the ape population group for SIMIAN_FLU. The
    /// disease is wrapped in a one-item list because the renderer takes a list;
    /// SinglePlayerGraphUpdate reads only its first entry.
    /// </summary>
    protected virtual void RefreshData()
    {
        Disease d = CGameManager.localPlayerInfo.disease;
        bool isApes = (d.diseaseType == Disease.EDiseaseType.SIMIAN_FLU);
        bool isZombies = (d.diseaseType == Disease.EDiseaseType.NECROA);

        this.zombieToggleContainer.SetActive(isZombies);
        this.apeToggleContainer.SetActive(isApes);
        this.apePopulationToggle.gameObject.SetActive(isApes);
        this.apePopulationToggle.SetOpen(isApes);

        this.graphRenderer.RefreshData(new List<Disease>()
            {
                d,
            },
            SinglePlayerGraphUpdate);
    }

    /// <summary>
    /// Creates a fresh GraphToggles map and adds one graph per name with its series colours. The
    /// series names here are the keys later used by UpdateGraph and SetDatasetHidden, so renaming
    /// one means renaming it in all three places. Cure mode builds Population, Lockdown, Vaccine,
    /// Disease and Authority; otherwise it builds Population, Ape Population, Cure, Disease and,
    /// when xenolith toggles exist, Xenolith.
    /// </summary>
    protected void InitSinglePlayerGraphs()
    {
        this.GraphToggles = new Dictionary<string, UIToggle[]>();
        this.graphRenderer.SetLabels("Time", "");

        if (this.isCure)
        {
            this.graphRenderer.AddGraph("Population", this.graphRenderer.areaGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Recovered", this.recoveredColor },
                { "Dead", this.deadColor },
                { "Infected", this.infectedColor },
                { "Healthy", this.healthyColor },
                { "No Intel", this.noIntelColor },
            });

            this.GraphToggles["Population"] = this.populationToggles;

            this.graphRenderer.AddGraph("Lockdown", this.graphRenderer.areaGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Free Population", this.freePopulationColor },
                { "Lockdown Population", this.lockdownPopulationColor },
            });

            this.GraphToggles["Lockdown"] = this.lockdownToggles;


            // The Vaccine series are filled by SinglePlayerGraphUpdate with fractions multiplied
            // by 100, and this graph and the cure-mode Disease graph both get a (0, 100) vector.
            this.graphRenderer.AddGraph("Vaccine", this.graphRenderer.lineGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Research", this.P1cureProgressColor },
                { "Production", this.P1cureRequirementColor },
            },
                new Vector2(0, 100));

            this.GraphToggles["Vaccine"] = this.cureToggles;

            this.graphRenderer.AddGraph("Disease", this.graphRenderer.lineGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Non-compliance", this.nonComplianceColor },
                { "Mortality Rate", this.mortalityRateColor },
                { "Infection Rate", this.infectionRateColor },
            },
                new Vector2(0, 100));

            this.GraphToggles["Disease"] = this.diseaseToggles;

            this.graphRenderer.AddGraph("Authority", this.graphRenderer.lineGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Authority", this.authorityColor },
            });

            this.GraphToggles["Authority"] = this.authorityToggles;
        }
        else
        {
            this.graphRenderer.AddGraph("Population", this.graphRenderer.areaGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Dead", this.deadColor },
                { "Zombies", this.zombieColor },
                { "Infected", this.infectedColor },
                { "Healthy", this.healthyColor },
            });

            this.GraphToggles["Population"] = this.populationToggles;

            this.graphRenderer.AddGraph("Ape Population", this.graphRenderer.areaGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Dead", this.deadApeColor },
                { "Intelligent", this.infectedApeColor },
                { "Wild", this.healthyApeColor },
            });

            this.GraphToggles["Ape Population"] = this.apePopulationToggles;

            this.graphRenderer.AddGraph("Cure", this.graphRenderer.lineGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Cure Progress", this.P1cureProgressColor },
                { "Cure Requirements", this.P1cureRequirementColor },
            });

            this.GraphToggles["Cure"] = this.cureToggles;

            this.graphRenderer.AddGraph("Disease", this.graphRenderer.lineGraphPrefab,
                new Dictionary<string, Color>()
            {
                { "Lethality", this.lethalityColor },
                { "Severity", this.severityColor },
                { "Infectivity", this.infectivityColor },
            });

            this.GraphToggles["Disease"] = this.diseaseToggles;

            if (this.xenolithToggles != null && this.xenolithToggles.Length != 0)
            {
                // The line colour is read from the first xenolith toggle's UIButtonColor default
                // colour, so the series matches its toggle; that toggle must carry a UIButtonColor
                // component.
                this.graphRenderer.AddGraph("Xenolith", this.graphRenderer.lineGraphPrefab,
                    new Dictionary<string, Color>()
                    {
                        {
                            "Xeno-forming",
                            this.xenolithToggles[0].GetComponent<UIButtonColor>().defaultColor
                        },
                    },
                    new Vector2(0, 100));

                this.GraphToggles["Xenolith"] = this.xenolithToggles;
            }
        }
    }

    /// <summary>
    /// Toggles whose own GameObject is inactive are skipped, so hidden toggles keep their value and
    /// their series keep their visibility. Each toggle that is changed hides its series when state
    /// is false.
    /// </summary>
    protected void SetTogglesState(UIToggle[] group, bool state)
    {
        foreach (UIToggle t in group)
        {
            if (t.gameObject.activeSelf)
            {
                t.value = state;
                ToggleDataset(t.name, !state);
            }
        }
    }

    /// <summary>
    /// Maps a toggle's GameObject name to a graph and series for the current mode; names not
    /// listed, such as population toggles, change nothing here. The same name can mean different
    /// series per mode: "Toggle_Graph_Cure_Research" drives Vaccine/Research in cure mode but
    /// Cure/Cure Progress otherwise.
    /// </summary>
    protected void ToggleDataset(string name, bool hidden)
    {
        if (this.isCure)
        {
            if (name == "Toggle_Graph_Cure_Research")
            {
                SetDatasetHidden("Vaccine", "Research", hidden);
            }
            else if (name == "Toggle_Graph_Cure_Production")
            {
                SetDatasetHidden("Vaccine", "Production", hidden);
            }
            else if (name == "Toggle_Graph_InfectionRate")
            {
                SetDatasetHidden("Disease", "Infection Rate", hidden);
            }
            else if (name == "Toggle_Graph_MortalityRate")
            {
                SetDatasetHidden("Disease", "Mortality Rate", hidden);
            }
            else if (name == "Toggle_Graph_ComplianceRisk")
            {
                SetDatasetHidden("Disease", "Non-compliance", hidden);
            }
            else if (name == "Toggle_Graph_Authority")
            {
                SetDatasetHidden("Authority", "Authority", hidden);
            }
        }
        else
        {
            if (name == "Toggle_Graph_Cure_Requirement")
            {
                SetDatasetHidden("Cure", "Cure Requirements", hidden);
            }
            else if (name == "Toggle_Graph_Cure_Research")
            {
                SetDatasetHidden("Cure", "Cure Progress", hidden);
            }
            else if (name == "Toggle_Graph_Infectivity")
            {
                SetDatasetHidden("Disease", "Infectivity", hidden);
            }
            else if (name == "Toggle_Graph_Severity")
            {
                SetDatasetHidden("Disease", "Severity", hidden);
            }
            else if (name == "Toggle_Graph_Lethality")
            {
                SetDatasetHidden("Disease", "Lethality", hidden);
            }
        }
    }

    /// <summary>
    /// Callback from graphRenderer.RefreshData. If there is no game or no disease, it shows the
    /// insufficient-data marker and stops; with an empty history it returns without touching the
    /// marker or the graphs.
    /// </summary>
    protected void SinglePlayerGraphUpdate(List<Disease> diseases, GameObject insufficientData, List<UILabel> xAxisLabels, List<UILabel> fixedXAxisLabels, GraphRenderer context)
    {
        Disease d = diseases[0];
        if (CGameManager.game == null || d == null)
        {
            insufficientData.SetActive(true);
            return;
        }

        List<GameStats> history = CGameManager.game.GetHistory(d);

        if (history.Count == 0)
        {
            return;
        }

        // One array per plotted value, indexed by history entry; all of them share turns as their
        // x values.
        float[] turns = new float[history.Count];
        float[] infectivity = new float[history.Count];
        float[] severity = new float[history.Count];
        float[] lethality = new float[history.Count];
        float[] authority = new float[history.Count];
        float[] cureProgress = new float[history.Count];
        float[] cureProgressFixed = new float[history.Count];
        float[] cureReq = new float[history.Count];
        float[] cureReqFixed = new float[history.Count];
        float[] xenolithState = new float[history.Count];

        // Cure mode has five population rows and a lockdown pair. Otherwise there are four rows
        // and lockdown stays null, so both are only indexed under isCure.
        float[][] populations;
        float[][] lockdown;
        if (this.isCure)
        {
            populations = new[]
            {
                new float[history.Count],           // Healthy
                new float[history.Count],           // Infected
                new float[history.Count],           // Recovered
                new float[history.Count],           // Dead
                new float[history.Count],           // No intelligence
            };

            lockdown = new[]
            {
                new float[history.Count],           // No lockdown
                new float[history.Count],           // Lockdown
            };
        }
        else
        {
            populations = new[]
            {
                new float[history.Count],           // Healthy
                new float[history.Count],           // Infected
                new float[history.Count],           // Zombie
                new float[history.Count],           // Dead
            };

            lockdown = null;
        }

        float[][] apePopulations = new[]
        {
            new float[history.Count],           // Wild
            new float[history.Count],           // Intelligent
            new float[history.Count],           // Dead
        };


        // The largest cure requirement or progress over the history, used to scale the non-cure
        // Cure graph to 0–100. Example: requirements 50 and 80 with progress 10 and 90 give 90, so
        // progress 90 plots as 100 and requirement 80 as floor(8000 / 90) = 88. The floor of 1
        // keeps the divisor positive when every value is zero.
        float cureReqMax = 0f;
        for (int i = 0; i < history.Count; i++)
        {
            if (i == 0 || history[i].cureRequirements > cureReqMax)
            {
                cureReqMax = history[i].cureRequirements;
            }
            if (history[i].cureProgress > cureReqMax)
            {
                cureReqMax = history[i].cureProgress;
            }
        }

        cureReqMax = Mathf.Max(cureReqMax, 1);

        // Destroy on each UILabel removes the label component itself, not its GameObject.
        foreach (UILabel l in xAxisLabels)
        {
            UnityEngine.Object.Destroy(l);
        }

        // The fixed labels are spread evenly over the turns played. Example: with 5 labels and
        // turns 1 to 41, spacing is 0.25, turnsPlayed is 40, and the texts floor(i × 0.25 × 40 +
        // 1) are 1, 11, 21, 31 and 41. The end labels show only once more than one turn has
        // passed; the inner ones show only when turnsPlayed + 1 reaches the label count, here from
        // 4 turns played.
        float spacing = 1f / (fixedXAxisLabels.Count - 1);
        int turnsPlayed = (history[history.Count - 1].turn - history[0].turn);
        fixedXAxisLabels[0].gameObject.SetActive(turnsPlayed > 1);
        fixedXAxisLabels[fixedXAxisLabels.Count - 1].gameObject.SetActive(turnsPlayed > 1);

        for (int i = 1; i < (fixedXAxisLabels.Count - 1); i++)
        {
            if (turnsPlayed + 1 >= fixedXAxisLabels.Count)
            {
                fixedXAxisLabels[i].gameObject.SetActive(true);
            }
            else
            {
                fixedXAxisLabels[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < fixedXAxisLabels.Count; i++)
        {
            fixedXAxisLabels[i].text = Mathf.FloorToInt((i * spacing * turnsPlayed) + 1).ToString();
        }

        for (int z = 0; z < history.Count; z++)
        {
            GameStats s = history[z];
            turns[z] = s.turn;
            // The three disease stats are clamped to 0–200 before plotting.
            infectivity[z] = Mathf.Clamp(s.infectiousness, 0, 200);
            severity[z] = Mathf.Clamp(s.severity, 0, 200);
            lethality[z] = Mathf.Clamp(s.lethality, 0, 200);

            if (this.isCure)
            {
                // In cure mode, authority and the vaccine values are multiplied by 100, so a
                // stored 0.35 plots as 35.
                authority[z] = s.authority * 100f;
                cureProgress[z] = s.vaccineResearch * 100f;
                cureReq[z] = s.vaccineProduction * 100f;
            }
            else
            {
                // Outside cure mode, progress and requirement are plotted relative to cureReqMax
                // and floored, and the xenolith value is taken unscaled.
                cureProgress[z] = Mathf.FloorToInt(100 * s.cureProgress / cureReqMax);
                cureProgressFixed[z] = Mathf.FloorToInt(s.cureProgress);
                cureReq[z] = Mathf.Floor(100 * s.cureRequirements / cureReqMax);
                cureReqFixed[z] = Mathf.Floor(s.cureRequirements);
                xenolithState[z] = s.crystalTerrainWeightedAvg;
            }


            Population pop;

            if (this.isCure)
            {
                // Each Population wraps one stats entry for a single breakdown type, and its
                // Fudged values are what gets plotted. The ape breakdown is computed in both
                // modes, though it is only sent for SIMIAN_FLU.
                Population lockdownPop = new Population(s, Population.Type.Lockdown);
                lockdown[0][z] = lockdownPop.Fudged[Population.Demographic.NoLockdown];
                lockdown[1][z] = lockdownPop.Fudged[Population.Demographic.Lockdown];
                pop = new Population(s, Population.Type.Cure);
            }
            else
            {
                pop = new Population(s, Population.Type.Necroa);
            }

            Population apePop = new Population(s, Population.Type.Simian);

            // The row order must match the keys passed to UpdateGraph below: row 2 is sent as
            // "Recovered" in cure mode and as "Zombies" otherwise.
            populations[0][z] = (float)pop.Fudged[Population.Demographic.Healthy];
            populations[1][z] = (float)pop.Fudged[Population.Demographic.Infected];
            populations[2][z] = (float)pop.Fudged[Population.Demographic.Zombie];
            populations[3][z] = (float)pop.Fudged[Population.Demographic.Dead];

            if (this.isCure)
            {
                populations[4][z] = (float)pop.Fudged[Population.Demographic.NoIntel];
            }

            apePopulations[0][z] = (float)apePop.Fudged[Population.Demographic.ApeWild];
            apePopulations[1][z] = (float)apePop.Fudged[Population.Demographic.ApeIntelligent];
            apePopulations[2][z] = (float)apePop.Fudged[Population.Demographic.ApeDead];
        }

        // The Ape Population and Xenolith graphs get data only for their own disease type;
        // Xenolith also requires the graph to have been added.
        if (d.diseaseType == Disease.EDiseaseType.SIMIAN_FLU)
        {
            context.UpdateGraph("Ape Population", turns, new Dictionary<string, float[]>()
            {
                { "Wild", apePopulations[0] },
                { "Intelligent", apePopulations[1] },
                { "Dead", apePopulations[2] },
            });
        }

        if (d.diseaseType == Disease.EDiseaseType.XENOLITH_TYPE
        && this.xenolithToggles != null && this.xenolithToggles.Length != 0)
        {
            context.UpdateGraph("Xenolith", turns, new Dictionary<string, float[]>()
            {
                { "Xeno-forming", xenolithState },
            });
        }

        // Graph names and series keys here must match those added in InitSinglePlayerGraphs for
        // the same mode.
        if (this.isCure)
        {
            context.UpdateGraph("Population", turns, new Dictionary<string, float[]>()
            {
                { "Healthy", populations[0] },
                { "Infected", populations[1] },
                { "Recovered", populations[2] },
                { "Dead", populations[3] },
                { "No Intel", populations[4] },
            });

            context.UpdateGraph("Lockdown", turns, new Dictionary<string, float[]>()
            {
                { "Free Population", lockdown[0] },
                { "Lockdown Population", lockdown[1] },
            });

            context.UpdateGraph("Vaccine", turns, new Dictionary<string, float[]>()
            {
                { "Research", cureProgress },
                { "Production", cureReq },
            });

            context.UpdateGraph("Authority", turns, new Dictionary<string, float[]>()
            {
                { "Authority", authority },
            });

            context.UpdateGraph("Disease", turns, new Dictionary<string, float[]>()
            {
                { "Mortality Rate", severity },
                { "Non-compliance", lethality },
                { "Infection Rate", infectivity },
            });
        }
        else
        {
            context.UpdateGraph("Population", turns, new Dictionary<string, float[]>()
            {
                { "Healthy", populations[0] },
                { "Infected", populations[1] },
                { "Zombies", populations[2] },
                { "Dead", populations[3] },
            });

            context.UpdateGraph("Cure", turns, new Dictionary<string, float[]>()
            {
                { "Cure Progress", cureProgress },
                { "Cure Requirements", cureReq },
            });

            context.UpdateGraph("Disease", turns, new Dictionary<string, float[]>()
            {
                { "Severity", severity },
                { "Lethality", lethality },
                { "Infectivity", infectivity },
            });
        }

        // The insufficient-data marker shows only when no graph reports Valid; one valid graph is
        // enough to hide it.
        bool isValid = false;
        foreach (Graph g in context.Graphs.Values)
        {
            isValid = isValid || g.Valid;
        }

        insufficientData.SetActive(!isValid);
    }
}
