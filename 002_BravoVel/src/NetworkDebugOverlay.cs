/*
 * Debug overlay for the Steam network layer. While it is shown, a task polls the network and
 * writes peer names with their game speed, the network state and the server flag into labels. The
 * hide button asks the UI manager to hide the overlay, and hiding it cancels the task.
 */
using System.Text;
using UnityEngine;

public class NetworkDebugOverlay : CGameOverlay {
    public UIButton hideButton;
    public UILabel connectedPeersLabel;
    public UILabel networkStateLabel;
    public UILabel isServerLabel;
    public UILabel latencyLabel;
    public UILabel pollDurationLabel;
    public UILabel receivedRPCLogLabel;
    public UILabel sentRPCLogLabel;
    public UILabel lobbyIDLabel;
    public UILabel hostNameLabel;
    public UILabel friendModeLabel;
    public UILabel diseaseModeLabel;
    public UILabel countryStartChoiceLabel;
    public UILabel winConditionLabel;
    public UILabel numberOfPlayersLabel;

    private CUIManager uiManager;
    private CNetworkSteam network;
    private TaskHandler taskHandler;

    public override void Initialise() {
        base.Initialise();

        uiManager = CUIManager.instance;
        // The network is read as CNetworkSteam, and the update task reads its PlayerInfos,
        // NetworkState and IsServer.
        network = CNetworkManager.network as CNetworkSteam;
        taskHandler = TaskHandler.Instance;

        EventDelegate.Set(hideButton.onClick, () => {
            uiManager.HideOverlay(this);
        });
    }

    public override void Setup() {
        base.Setup();

    }

    public override void SetActive(bool state) {
        base.SetActive(state);

        if (state) {
            // The task is registered under a fixed name so that the else branch can cancel that
            // same task when the overlay is hidden.
            taskHandler.AddTask(() => {
                var peers = network.PlayerInfos;

                var text = new StringBuilder();
                // Each peer gets one line, for example "Alice Speed:2".
                foreach (var p in peers) {
                    text.Append(p.name);
                    text.Append(' ');
                    text.Append("Speed:");
                    text.Append(p.gameSpeed);
                    text.AppendLine();
                }

                connectedPeersLabel.text = text.ToString();
                networkStateLabel.text = network.NetworkState.ToString();

                isServerLabel.text = network.IsServer.ToString();
            }, "networkDebugLabelUpdates", 0f, true);
        } else {
            taskHandler.CancelTask("networkDebugLabelUpdates");
        }
    }
}
