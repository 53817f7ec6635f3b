/*
 * Shows a progress message and one dialog at a time, from a single instance kept across scene
 * loads. Each Show method wraps its setup in an action for Open, which runs it at once or queues
 * it while a dialog is open. Layout chooses the visible buttons and clears the previous callbacks.
 * Accept, Cancel, Ok and Third close the dialog through Close, which runs the matching callback
 * and then opens the next queued dialog. A dialog hides the progress window, as does setting
 * Finished to true.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.pelvania.common.localization;

/// <summary>
/// The app's modal windows, on the "ModalWindow" object that survives scene loads: a progress
/// window that stays until Finished is set or a dialog takes its place, and one dialog at a time
/// (accept, cancel/ok, three buttons, tips) whose callbacks run when its buttons close it. A dialog
/// asked for while another is open waits its turn.
/// </summary>
public class ModalWindowHandler : MonoBehaviour
{
    public enum WindowType
    {
        CancelOk,
        Accept
    }

    /// <summary>
    /// Set by the first instance's Awake; later copies destroy themselves.
    /// </summary>
    public static ModalWindowHandler Instance;

    public GameObject messageWindow;
    public TextMeshProUGUI messageTitle;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI messageExtra;

    public GameObject dialogWindow;
    public TextMeshProUGUI dialogTitle;
    public TextMeshProUGUI dialogText;
    public Button acceptButton;
    public Button cancelButton;
    public Button okButton;
    public Button thirdButton;
    public TextMeshProUGUI cancelLabel;
    public TextMeshProUGUI okLabel;
    public TextMeshProUGUI thirdLabel;
    public Toggle dontShowToggle;

    /// <summary>
    /// Starts true: nothing is pending until ShowMessageWindow clears it.
    /// </summary>
    private bool finished = true;
    private bool open;
    /// <summary>
    /// Setup actions of dialogs requested while one was open, run first in, first out.
    /// </summary>
    private readonly Queue<Action> waiting = new Queue<Action>();
    private Action onAccept, onCancel, onOk, onThird;

    // **
    public bool Finished
    {
        get { return finished; }
        set
        {
            // Setting false only records the value; the window is hidden only when true is set.
            finished = value;
            if (finished)
                messageWindow.SetActive(false);
        }
    }

    // **************************************************
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            // The return skips the window hiding below for the copy being destroyed.
            DestroyImmediate(gameObject);
            return;
        }

        messageWindow.SetActive(false);
        dialogWindow.SetActive(false);
    }

    // **************************************************
    public void ShowMessageWindow(string _title, string _message)
    {
        // Opening a dialog also hides this window but leaves finished false.
        finished = false;
        UpdateMessageWindow(_title, _message);
        messageWindow.SetActive(true);
    }

    // **************************************************
    public void UpdateMessageWindow(string _title, string _message, string _extra = "")
    {
        messageTitle.text = _title;
        messageText.text = _message;
        messageExtra.text = _extra;
    }

    // **************************************************
    public void ShowAcceptWindow(string _title, string _message, Action _onAccept)
    {
        // The setup runs inside Open, so a queued request lays out its window only when its turn
        // comes.
        Open(() =>
        {
            Layout(_title, _message, true, false, false, false);
            onAccept = _onAccept;
        });
    }

    // **************************************************
    public void ShowAcceptWindowWithButton(string _title, string _message, Action<bool> _onAccept)
    {
        Open(() =>
        {
            Layout(_title, _message, true, false, false, true);
            // The toggle is read when accept is pressed. Layout has set it to off when the window
            // opens.
            onAccept = () => _onAccept(dontShowToggle.isOn);
        });
    }

    // **************************************************
    public void ShowCancelOkWindow(string _title, string _message, Action _onCancel, Action _onOk, string _cancelText = "", string _okText = "", WindowType _type = WindowType.CancelOk)
    {
        Open(() =>
        {
            Layout(_title, _message, false, true, false, false);
            SetLabel(cancelLabel, _cancelText);
            SetLabel(okLabel, _okText);
            onCancel = _onCancel;
            onOk = _onOk;
        });
    }

    // **************************************************
    public void ShowCancelOkWindowWithTwoButtons(string _title, string _message, Action _onCancel, Action _onSecond, Action _onThird, string _cancelText, string _secondText, string _thirdText)
    {
        Open(() =>
        {
            Layout(_title, _message, false, true, true, false);
            SetLabel(cancelLabel, _cancelText);
            SetLabel(okLabel, _secondText);
            SetLabel(thirdLabel, _thirdText);
            onCancel = _onCancel;
            onOk = _onSecond;
            onThird = _onThird;
        });
    }

    // **************************************************
    public void ShowARCoreWindow(Action _onClose)
    {
        ShowAcceptWindow("", LanguageHandler.Instance.GetString("message_arcore"), _onClose);
    }

    // **************************************************
    public void ShowTapWindow(Action _onClose)
    {
        ShowAcceptWindow("", LanguageHandler.Instance.GetString("message_tap"), _onClose);
    }

    // **************************************************
    public void ShowARVRStandaloneTipsWindow(bool _vr, Action<bool> _dontShow)
    {
        ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("tip"), LanguageHandler.Instance.GetString(_vr ? "tip_vr_standalone" : "tip_ar_standalone"), _dontShow);
    }

    // **************************************************
    /// <summary>Presses the open dialog's accept button, as the user would.</summary>
    public void Accept()
    {
        // Does nothing unless the open dialog shows its accept button, so a cancel/ok dialog
        // ignores it.
        if (open && acceptButton.gameObject.activeSelf)
            Close(onAccept);
    }

    // **************************************************
    public void Cancel()
    {
        // Unlike Accept, this has no button check. On an accept dialog, the onCancel that Layout
        // cleared is null, so the dialog just closes.
        if (open)
            Close(onCancel);
    }

    // **************************************************
    public void Ok()
    {
        if (open)
            Close(onOk);
    }

    // **************************************************
    public void Third()
    {
        if (open)
            Close(onThird);
    }

    // **************************************************
    private void Open(Action _show)
    {
        // A later request waits in the queue instead of replacing the open dialog.
        if (open)
        {
            waiting.Enqueue(_show);
            return;
        }

        open = true;
        _show();
        // The dialog takes the progress window's place on screen without changing Finished.
        messageWindow.SetActive(false);
        dialogWindow.SetActive(true);
    }

    // **************************************************
    private void Close(Action _callback)
    {
        // open is cleared and the window hidden before the callback runs, so the callback may open
        // another dialog at once.
        open = false;
        dialogWindow.SetActive(false);
        _callback?.Invoke();

        // If the callback opened a dialog, open is true again and the queue waits. For example,
        // with one dialog queued and a callback that shows another, the callback's dialog shows
        // first.
        if (!open && waiting.Count > 0)
            Open(waiting.Dequeue());
    }

    // **************************************************
    private void Layout(string _title, string _message, bool _accept, bool _cancelOk, bool _third, bool _dontShow)
    {
        dialogTitle.text = _title;
        dialogText.text = _message;
        acceptButton.gameObject.SetActive(_accept);
        cancelButton.gameObject.SetActive(_cancelOk);
        okButton.gameObject.SetActive(_cancelOk);
        thirdButton.gameObject.SetActive(_third);
        dontShowToggle.gameObject.SetActive(_dontShow);
        dontShowToggle.isOn = false;
        // The previous dialog's callbacks are dropped, so a button this layout hides can't run an
        // old action.
        onAccept = onCancel = onOk = onThird = null;
    }

    // **************************************************
    /// <summary>An empty text gives the button its own label, the translation of its name.</summary>
    private void SetLabel(TextMeshProUGUI _label, string _text)
    {
        // The label object's name serves as the translation key.
        _label.text = _text == "" ? LanguageHandler.Instance.GetString(_label.name) : _text;
    }
}
