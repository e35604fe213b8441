/*
 * Shows a message with confirm and cancel buttons and reports the result in two ways: through the
 * onConfirm and onCancel events, which stay subscribed, and through a one-shot callback pair
 * passed to Show(Action, Action). ShowSequence clears m_resolved, and Confirm or Cancel sets it
 * again. Hiding or destroying an unresolved dialog runs Cancel, so a showing that ends without a
 * click still reports a cancel. Either result hides the dialog when closeOnSubmitOrCancel is set.
 */
using System;
using System.Collections;
using ShroudDatabase;
using UnityEngine;

public class ConfirmationDialogUI : DialogUI
{
	[SerializeField]
	protected UIButton confirmButton = null;

	[SerializeField]
	protected UIButton cancelButton = null;

	[SerializeField]
	private UILabel dialogLabel = null;

	[SerializeField]
	private UILabel confirmLabel = null;
	
	[SerializeField]
	private UILabel cancelLabel = null;

	public bool closeOnSubmitOrCancel = true;

	public event Action onCancel = null;
	public event Action onConfirm = null;

	private Action m_confirmCallback = null;
	private Action m_cancelCallback = null;
	
	/// <summary>
	/// Starts true, so hiding or destroying a dialog that was never shown does not run Cancel.
	/// </summary>
	protected bool m_resolved = true;
	
	public override IEnumerator ShowSequence()
	{
		this.m_resolved = false;
		return base.ShowSequence();
	}

	public override IEnumerator HideSequence()
	{
        if (this.m_resolved == false)
        {
            Cancel();
        }
        return base.HideSequence();
	}

    public void Show(Action onConfirm, Action onCancel)
    {
        // A pending cancel callback belongs to the previous caller, so it runs before the new pair
        // replaces it; the onCancel event is not raised here.
        if (this.m_cancelCallback != null)
        {
            this.m_cancelCallback();
        }
        this.m_confirmCallback = onConfirm;
        this.m_cancelCallback = onCancel;

        Show();
    }

	public void Show(bool hideConfirmButton)
	{
		if (hideConfirmButton && this.confirmButton != null)
		{
			// Nothing in this class activates the button again, so it stays hidden on later
			// showings.
			NGUITools.SetActive(this.confirmButton.gameObject, false);
		}

		Show();
	}

	public void SetMessage(ILocString text)
	{
		if (this.dialogLabel != null)
		{
			LocStringExt.SetText(this.dialogLabel, text);
		}
	}

	public void SetConfirmButtonText(ILocString text)
	{
		if (this.confirmLabel != null)
		{
			LocStringExt.SetText(this.confirmLabel, text);
		}
	}

	public void SetCancelButtonText(ILocString text)
	{
		if (this.cancelLabel != null)
		{
			LocStringExt.SetText(this.cancelLabel, text);
		}
	}

	public override void SetData (object data)
	{
		if(data is ConfirmationDialogArgs)
		{
			ConfirmationDialogArgs details = (ConfirmationDialogArgs)data;
			this.SetMessage (details.ConfirmationMessage);
			this.SetConfirmButtonText (details.ConfirmButtonText);
			this.SetCancelButtonText (details.CancelButtonText);
		}
		else 
		{
			base.SetData (data);
		}
	}

	protected virtual void OnEnable()
	{
        // Both buttons must be assigned, or this line throws. Each subscription here is matched by
        // a removal in OnDisable, so a click does not run the handler twice after the object is
        // re-enabled.
        UIEventListener.Get(this.confirmButton.gameObject).onClick += (OnConfirmClicked);
		UIEventListener.Get (this.cancelButton.gameObject).onClick += OnCancelClicked;
	}

	protected virtual void OnDisable()
	{
        // Unity's overloaded bool check skips unsubscribing from a destroyed button.
        if (this.confirmButton)
        {
			UIEventListener.Get(this.confirmButton.gameObject).onClick -= OnConfirmClicked;
		}

       if (this.cancelButton)
        {
			UIEventListener.Get(this.cancelButton.gameObject).onClick -= OnCancelClicked;
		}
	}

	private void OnDestroy()
	{
        if (this.m_resolved == false)
        {
            Cancel();
        }
    }

	private void OnConfirmClicked (GameObject button)
	{
        Confirm();
	}

	private void OnCancelClicked (GameObject button)
	{
        Cancel();
	}

	public virtual void Confirm()
	{
        // Dropping the cancel callback means a later Show(Action, Action) cannot report this
        // confirmed request as cancelled.
        this.m_cancelCallback = null;
		this.m_resolved = true;

        // The callback is taken out of the field before it runs. A handler that calls Show(Action,
        // Action) therefore keeps its new callbacks, and the old callback cannot run twice.
        var callback = this.m_confirmCallback;
        this.m_confirmCallback = null;

		if (this.onConfirm != null)
		{
            this.onConfirm();
		}

        if (callback != null)
        {
            callback();
        }

		if(this.closeOnSubmitOrCancel && this.m_resolved)
		{
			this.Hide ();
		}
	}

	protected virtual void Cancel()
	{
		this.m_confirmCallback = null;
		this.m_resolved = true;

        var callback = this.m_cancelCallback;
        this.m_cancelCallback = null;

		if(this.onCancel != null)
		{
            this.onCancel();
		}

        if (callback != null)
        {
            callback();
        }

		// As in Confirm, a handler may show the dialog again, which clears m_resolved; then the
		// dialog stays open.
		if(this.closeOnSubmitOrCancel && this.m_resolved)
		{
			this.Hide ();
		}
	}
}
