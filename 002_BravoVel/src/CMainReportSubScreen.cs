/*
 * Bug report form whose send button stays disabled until the email is valid, a category is picked,
 * the description is non-empty and no cooldown is running. Sending posts those fields, the
 * newsletter flag and optional system info as a web form. A response body of exactly "ok" clears
 * the description and starts a cooldown with a confirmation. Any other response re-enables sending
 * and shows an error.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using Accessibility;

public class CMainReportSubScreen : CMainSubScreen
{
    public UIButton reportButtonSend;
    public UIButton reportButtonPrivacy;

    public UILabel reportFrom;
    public UILabel reportSubject;
    public UILabelAutotranslate reportSubjectAuto;
    public UILabel reportBody;

    public UIInput inputFrom;
    public UIInput inputBody;

    public UIToggle reportSystem;
    public UIToggle reportNewsletter;

    public UIDropdownPopupList reportCatagoryList;
    public string[] catagories;

    public float submitCooldown;

    public string defaultEmail;
    public string defaultCatagoryTag;
    public string defaultDescriptionTag;

    public CConfirmOverlay mpConfirm;

    private bool mbEmailChanged;
    private bool mbCatagoryChanged;
    private bool mbDescriptionChanged;
    private bool mbSendCooldown;
    private bool mbSystem;
    private bool mbNewsletter;

    
    /// <summary>
    /// Wires the controls, fills the category dropdown from the catagories array, then resets the
    /// form so sending starts disabled.
    /// </summary>
    public override void Initialise()
    {
        base.Initialise();

        // Add appends SendPOST to any handlers already on the button, whereas Set replaces
        // existing handlers.
        EventDelegate.Add(reportButtonSend.onClick, SendPOST);
        EventDelegate.Set(reportButtonPrivacy.onClick, Privacy);

        // ReportSystem and Newsletter flip their flags on each change instead of reading the
        // toggle, so the flags match only if both toggles start unchecked, as the false values
        // below assume.
        EventDelegate.Set(reportSystem.onChange, ReportSystem);
        EventDelegate.Set(reportNewsletter.onChange, Newsletter);

        EventDelegate.Set(inputBody.onSubmit, NewLine);

        reportFrom.onChange = ChangeEmail;
        reportSubject.onChange = ChangeCatagory;
        reportBody.onChange = ChangeDescription;

        mbSystem = false;
        mbNewsletter = false;

        reportCatagoryList.AddListElements(null, new List<string>(catagories), null);

        SetDefaults();
    }

    public override void SetActive(bool b)
    {
        AccessibilityMgr.OnScreenSetActive(this, b);
        // Read before base.SetActive so it holds the prior state; the controller cursor is turned
        // off only when the screen was showing.
        bool wasActive = isActive;
        base.SetActive(b);
        if (b)
        {
            CSteamControllerManager.instance.UseControllerCursor = true;
            mpConfirm = CUIManager.instance.redConfirmOverlay;
            return;
        }
        else if (wasActive)
        {
            CSteamControllerManager.instance.UseControllerCursor = false;            
        }
        // Reached only on deactivation, because the active branch returns; Cooldown runs on
        // CUIManager and is not stopped here.
        StopAllCoroutines();
    }

    public void SendPOST()
    {
        // Disabled at once so a second click cannot send again; SendFail or Cooldown turns it back
        // on.
        reportButtonSend.isEnabled = false;

        WWWForm form = new WWWForm();

        string url = "https://www.support.example/gamesupport.php";

        form.AddField("email", reportFrom.text);
        form.AddField("news", ((mbNewsletter) ? 1 : 0));
        form.AddField("cat", reportSubject.text);
        form.AddField("desc", reportBody.text);

        if (mbSystem)
        {
            string sysInfo = "PC OS - " + SystemInfo.operatingSystem +
                            "  \n" + "PC CPU - " + SystemInfo.processorType +
                            "  \n" + "PC memory - " + SystemInfo.systemMemorySize +
                            "  \n" + "graphics device - " + SystemInfo.graphicsDeviceName +
                            "  \n" + "graphics texture - " + SystemInfo.maxTextureSize +
                            "  \n" + "graphics shader - " + SystemInfo.graphicsShaderLevel +
                            "  \n" + "graphics memory - " + SystemInfo.graphicsMemorySize;

            form.AddField("sysinfo", sysInfo);
        }

        StartCoroutine(POSTCo(url, form));
    }

    /// <summary>
    /// Compares the response body with "ok": a match counts as success, any other text as failure.
    /// When the text is null neither branch runs and the button stays disabled.
    /// </summary>
    private IEnumerator POSTCo(string url, WWWForm form)
    {
        var www = UnityEngine.Networking.UnityWebRequest.Post(url, form);

        yield return www.SendWebRequest();

        if (www.downloadHandler.text != null)
        {
            if (www.downloadHandler.text.CompareTo("ok") != 0)
            {
                SendFail();
            }
            else
            {
                inputBody.value = "";
                inputBody.isSelected = false;
                
                // Started on CUIManager, so deactivating this screen does not cut the cooldown
                // short.
                CUIManager.instance.StartCoroutine(Cooldown());
            }
        }
    }
    
    /// <summary>
    /// Clears all three change flags, so each field must change again before CheckSend allows
    /// sending.
    /// </summary>
    public void SetDefaults()
    {
        reportFrom.text = defaultEmail;
        reportSubjectAuto.SetInitialText(defaultCatagoryTag);
        reportBody.text = CLocalisationManager.GetText(defaultDescriptionTag);
        reportButtonSend.isEnabled = false;

        mbEmailChanged = false;
        mbCatagoryChanged = false;
        mbDescriptionChanged = false;
    }

    private void Privacy()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();
        CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Privacy"));
    }

    private void ReportSystem()
    {
        mbSystem = !mbSystem;
    }

    private void Newsletter()
    {
        mbNewsletter = !mbNewsletter;
    }

    private void ChangeEmail()
    {
        mbEmailChanged = IsValidEmail(inputFrom.value);
        CheckSend();
    }

    private void ChangeCatagory()
    {
        mbCatagoryChanged = true;
        CheckSend();
    }

    private void ChangeDescription()
    {
        mbDescriptionChanged = inputBody.value.Length > 0;
        CheckSend();
    }

    private void NewLine()
    {
        inputBody.value = inputBody.value + Environment.NewLine;
        StartCoroutine(InputFocus(inputBody));
    }

    private IEnumerator InputFocus(UIInput input)
    {
        yield return new WaitForEndOfFrame();
        UIInput.current = input;
        UICamera.selectedObject = input.gameObject;
    }

    private static bool IsValidEmail(string email)
    {
        return Regex.IsMatch(email, "\\A[a-z0-9]+([-._][a-z0-9]+)*@([a-z0-9]+(-[a-z0-9]+)*\\.)+[a-z]{2,4}\\z") && Regex.IsMatch(email, "^(?=.{1,64}@.{4,64}$)(?=.{6,100}$).*");
    }

    private void CheckSend()
    {
        reportButtonSend.isEnabled = (mbEmailChanged && mbCatagoryChanged && mbDescriptionChanged && !mbSendCooldown);
    }

    /// <summary>
    /// Shows the success message and blocks sending for submitCooldown seconds; CheckSend then sets
    /// the final button state from the field flags.
    /// </summary>
    private IEnumerator Cooldown()
    {
        mpConfirm.ShowLocalised("FE_Bug_Report_Title", "FE_Bug_Report_Text", null, "OK");

        mbSendCooldown = true;
        reportButtonSend.isEnabled = false;
        yield return new WaitForSeconds(submitCooldown);
        mbSendCooldown = false;
        reportButtonSend.isEnabled = true;
        CheckSend();
    }

    private void SendFail()
    {
        reportButtonSend.isEnabled = true;
        mpConfirm.ShowLocalised("FE_Bug_Send_Error_Title", "FE_Bug_Send_Error_Text", null, "OK");
    }
}
