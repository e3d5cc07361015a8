/*
 * Shows one friend row: a name button, an avatar and an online/offline icon pair. A single static
 * pool shared by all cells recycles rows; CreateObject reuses a pooled cell or clones the prefab,
 * and Populate then fills it.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class MPFriendTableCell : MonoBehaviour
{
    public UIButton         button;
    public UILabel          buttonLabel;
    public UITexture        avatar;
    public UISprite         invitedIcon;
    public GameObject[]     statusIcons;

    private CSteamID        steamID = CSteamID.Nil;

    private static List<MPFriendTableCell> objectPool = new List<MPFriendTableCell>();

    public void Populate(CSteamID friendSteamID, string friendName, Texture friendAvatar, bool isOnline, Action<CSteamID> onButtonClick)
    {
        steamID = friendSteamID;
        avatar.mainTexture = friendAvatar;
        buttonLabel.text = friendName;
        // Set replaces any earlier handler, and the lambda reads the steamID field at click time,
        // so a recycled cell reports the friend it was last populated with.
        EventDelegate.Set(button.onClick, () => onButtonClick(steamID));

        // Show the matching status icon
        statusIcons[0].SetActive(!isOnline);
        statusIcons[1].SetActive(isOnline);
    }

    public static void PoolObject(MPFriendTableCell ob)
    {
        ob.gameObject.SetActive(false);
        objectPool.Add(ob);
        // Clearing the click handlers stops a pooled cell from still invoking the previous
        // screen's callback.
        ob.button.onClick.Clear();
    }

    public static MPFriendTableCell CreateObject(Component prefab)
    {
        MPFriendTableCell cell;
        if (objectPool.Count > 0)
        {
            // Reuse a pooled cell
            cell = objectPool[0];
            objectPool.RemoveAt(0);
            cell.gameObject.SetActive(true);
        }
        else
        {
            cell = Instantiate(prefab.gameObject).GetComponent<MPFriendTableCell>();
        }
        return cell;
    }
}
