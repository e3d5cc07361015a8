/*
 * Shows the title of a chosen scenario in a label through SetInformation; the button and input
 * field are exposed for the inspector.
 */
using UnityEngine;

public class CScenarioReportSubScreen : CMainSubScreen
{
    public UIButton ReportButton;
    public UIInput ReasonField;
    public UILabel scenarioName;

    private string ReportedScenario;
    private string ReportedText;

    private void Initalise()
    {
    }

    public void SetInformation(ScenarioInformation selectedScenario)
    {
        scenarioName.text = selectedScenario.scenTitle;
    }
}
