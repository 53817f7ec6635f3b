/*
 * Gates the home screen behind an access code kept in an encrypted local file. At start the panel
 * is hidden if a login already happened; otherwise the stored code is checked again with the
 * server, or the input field gets focus when no file exists. A typed code of the form text-number
 * is split on '-' and posted with the device identifier. A successful reply gives expiration and
 * last-check dates, which SaveCodeFile encrypts to disk before it hides the panel. When the server
 * can't be reached, the dates in the file decide whether the user may continue offline. The shared
 * `code` field carries the code between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace com.pelvania.home
{
    public class CodeValidator : MonoBehaviour
    {
        /// <summary>
        /// Holds the TMP_InputField. It gets focus through the event system when there is no code
        /// file or the stored code has expired, and ShowPanel clears its text.
        /// </summary>
        public GameObject codeIF;
        public Button validateButton;
        public TextMeshProUGUI error_text;
        
        /// <summary>
        /// Set by SetCode or from the file. It must hold the code before the coroutine sends it and
        /// before SaveCodeFile writes it.
        /// </summary>
        private string code = "";
        
        EventSystem system;

        CanvasGroup canvasGroup;

        void Start()
        {
            error_text.text = "";

            system = EventSystem.current;

            canvasGroup = GetComponent<CanvasGroup>();

            // The static flag is set by EnterAsGuest and SaveCodeFile, so a later scene load skips
            // the file check.
            if(Utils.logged)
            {
                HidePanel();
            }
            else
            {
                CheckCodeFile();
            }
        }

        void Update()
        {

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Enter runs the same listeners as a click on the button.
                validateButton.onClick.Invoke();
            }

        }

        public void EnterAsGuest()
        {
            Utils.logged = true;
            Utils.guest = true;
            // Both flags are set before the modal opens. One callback opens the contact link and
            // the other hides the panel.
            ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("hello"), LanguageHandler.Instance.GetString("message_guest"), () => { Application.OpenURL(Utils.contact_us); }, () => { HidePanel(); }, LanguageHandler.Instance.GetString("modal_code"), LanguageHandler.Instance.GetString("modal_continue"));
        }

        public void SetCode(TMP_InputField _input)
        {
            code = _input.text;
        }

        public void ValidateCode()
        {
            error_text.text = "";

            // This callback only handles a failed connection. Replies from the server are handled
            // inside the coroutine.
            StartCoroutine(ValidateCodeCoroutine((bool connected) =>
            {
                if (!connected)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_internet"), () => { });
                }
            }));
        }

        public void ShowPanel()
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            codeIF.GetComponent<TMP_InputField>().text = "";
        }

        private void HidePanel()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        private IEnumerator ValidateCodeCoroutine(System.Action<bool> connected)
        {
            // An empty code ends the coroutine silently and never calls the callback, so nothing
            // is shown.
            if (code == "")
            {
                yield break;
            }

            // For "ABC-12" the request sends code "ABC" and extension "12". Input such as "ABC",
            // "A-B-1" or "ABC-x" shows the incorrect-code text without a request.
            string[] split = code.Split(new char[] { '-' });
            int n;
            if (split.Length != 2 || !int.TryParse(split[1], out n))
            {
                error_text.text = LanguageHandler.Instance.GetString("error_code_incorrect");
                yield break;
            }

            WWWForm form = new WWWForm();
            form.AddField("hash", Utils.hash);
            form.AddField("code", split[0]);
            form.AddField("extension", split[1]);
            form.AddField("device", SystemInfo.deviceUniqueIdentifier);
            form.AddField("opSys", "windows");

            using (UnityWebRequest www = UnityWebRequest.Post(Utils.server + Utils.url_login, form))
            {
                yield return www.SendWebRequest();

                // Any unsuccessful result, HTTP error statuses included, is reported as no
                // connection, so callers fall back to their offline handling.
                if (www.result != UnityWebRequest.Result.Success)
                {
                    connected(false);
                    yield break;
                }

                // This is called before the body is parsed, so a reply from the server never
                // triggers the offline branch, even an error reply.
                connected(true);

                try
                {
                    string responseData = www.downloadHandler.text;
                    // The first field is either "error" followed by a message, or something else
                    // followed by the expiration and last-check dates.
                    string[] responseSplit = responseData.Split(new char[] { ';' });

                    if (responseSplit[0] == "error")
                    {
                        string message = responseSplit[1];
                        Debug.Log(responseData);

                        // Prefixes are tested in order and the first match decides.
                        if (message.StartsWith("no result"))
                        {
                            error_text.text = LanguageHandler.Instance.GetString("error_code_incorrect");
                            yield break;
                        }

                        if (message.StartsWith("code expired"))
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_expired"), () => { });
                            yield break;
                        }

                        if (message.StartsWith("operating system not valid"))
                        {
                            string os = "Windows";
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), string.Format(LanguageHandler.Instance.GetString("error_code_os"), os), () => { });
                            yield break;
                        }

                        if (message.StartsWith("no result 2"))
                        {
                            error_text.text = LanguageHandler.Instance.GetString("error_code_incorrect");
                            yield break;
                        }

                        if (message.StartsWith("device limit"))
                        {
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_device_limit"), () => { });
                            yield break;
                        }

                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                        yield break;
                    }

                    // A reply with too few fields throws here. Parse and write failures in
                    // SaveCodeFile also land in the catch below as the generic error.
                    SaveCodeFile(responseSplit[1], responseSplit[2]);
                }
                catch (System.Exception)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_unexpected"), () => { });
                }
            }
        }

        /// <summary>
        /// The next-check date is the last check plus one month, capped at two days before
        /// expiration. Example: last check on day 0 with expiration on day 15 gives a month later,
        /// which is past expiration, so the next check becomes day 13.
        /// </summary>
        private void SaveCodeFile(string _expiration, string _lastCheck)
        {
            string lastcheck = "";

            DateTime lastCheck = DateTime.Parse(_lastCheck);
            DateTime expiration;

            lastCheck = lastCheck.AddMonths(1);
            lastcheck = lastCheck.ToString("yyyy-MM-dd");

            // The left side is reparsed from its formatted text, so its time of day is dropped
            // before the comparison.
            if (DateTime.Compare(DateTime.Parse(lastcheck), DateTime.Parse(_expiration)) > 0)
            {
                expiration = DateTime.Parse(_expiration);
                expiration = expiration.AddDays(-2);
                lastcheck = expiration.ToString("yyyy-MM-dd");
            }

            // The record is code;expiration;lastCheck;nextCheck, and CheckCodeFile reads fields 0
            // to 3 in that order.
            string codeFileContent = Encryption.SimpleEncrypt(code + ";" + _expiration + ";" + _lastCheck + ";" + lastcheck, Utils.encryption_key_code, Utils.encryption_auth_code, null);

            System.IO.File.WriteAllText(Utils.local_path + Utils.code_data, codeFileContent);

            Utils.logged = true;

            HidePanel();
        }

        private void CheckCodeFile()
        {
            // With no file, the input gets focus and the user has to type a code.
            if (!System.IO.File.Exists(Utils.local_path + Utils.code_data))
            {
                system.SetSelectedGameObject(codeIF, new BaseEventData(system));
                return;
            }
            string codeFileContent = System.IO.File.ReadAllText(Utils.local_path + Utils.code_data);
            string[] split = Encryption.SimpleDecrypt(codeFileContent, Utils.encryption_key_code, Utils.encryption_auth_code).Split(new char[] { ';' });
            // The stored code is put back in the field so the coroutine sends it again; an online
            // success rewrites the file.
            code = split[0];

            StartCoroutine(ValidateCodeCoroutine((bool connected) =>
            {
                if (!connected)
                {
                    // if code expired: show window and focus code text field
                    if (DateTime.Parse(split[1]).Date < DateTime.Now.Date)
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_expired"), () =>
                        {
                            system.SetSelectedGameObject(codeIF, new BaseEventData(system));
                        });

                        return;
                    }

                    DateTime lastcheck = DateTime.Parse(split[2]);
                    // Takes the later of the stored last check and today.
                    if (lastcheck.Date <= DateTime.Now.Date)
                    {
                        lastcheck = DateTime.Now;
                    }

                    DateTime lastcheck2 = DateTime.Parse(split[3]);

                    // Once the next-check date is not after that day, an online check is required,
                    // and the OK button retries with the code still held.
                    if (lastcheck2.Date <= lastcheck.Date)
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_code_check"), () => { ValidateCode(); });
                        return;
                    }

                    // Otherwise access continues offline. SaveCodeFile derives a new next-check
                    // date from this last-check date, logs the user in and hides the panel.
                    SaveCodeFile(DateTime.Parse(split[1]).ToString("yyyy-MM-dd"), lastcheck.ToString("yyyy-MM-dd"));

                }
            }));

        }
    }
}
