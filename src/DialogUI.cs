/*
 * Drives a UI dialog through show and hide phases, each run as a tracked coroutine, and raises
 * events at the start and end of each phase. Show and Hide build a sequence from the virtual
 * ShowSequence or HideSequence. The helper sequences call OnShowStarted or OnHideStarted as soon
 * as the sequence is built, and call the finished callback only after a wait or a child dialog's
 * sequence completes. Starting one phase stops the other's routine. Three flags track the phases:
 * during a hide tween, Shown and FullyVisible are false while Visible stays true until the hide
 * finishes.
 */
using UnityEngine;
using System;
using System.Collections;

public class DialogUI : MonoBehaviour
{
	public event Action<DialogUI> onShowStarted;
	public event Action<DialogUI> onShowFinished;
	public event Action<DialogUI> onHideStarted;
	public event Action<DialogUI> onHideFinished;

	public bool Shown { get { return _shown; } protected set { this._shown = value; } }
	public bool Visible { get { return _visible; } protected set { this._visible = value; } }
	public bool FullyVisible { get { return _fullyVisible; } protected set { this._fullyVisible = value; } }
	protected const float kDefaultTweenDuration = 0.3f;

	private bool _shown = false;
	private bool _visible = false;
	private bool _fullyVisible = false;
	private Quavolia.TrackedCoroutine _showSequenceRoutine = null;
	private Quavolia.TrackedCoroutine _hideSequenceRoutine = null;

	public float m_defaultTweenDuration = kDefaultTweenDuration;

	protected virtual void Awake()
	{
		this.Shown = false;
		this.Visible = false;
		// Starts with the child UI hidden at zero duration; Shown and Visible are cleared, and
		// FullyVisible keeps its false initializer.
		gameObject.ShowUIInChildren(false, 0);
	}

	public bool Show()
	{
		if (gameObject.activeInHierarchy)
		{
			// Created on the first Show and reused afterwards; a call while it is running returns
			// false rather than restarting.
			_showSequenceRoutine = _showSequenceRoutine ?? new Quavolia.TrackedCoroutine(this);
			if (!_showSequenceRoutine.IsRunning)
			{
				IEnumerator sequence = ShowSequence();
				// Running is checked again because building the sequence runs OnShowStarted and
				// subclass code before the routine starts; a null sequence from an override means
				// nothing starts.
				if (sequence != null && !_showSequenceRoutine.IsRunning)
				{
					_showSequenceRoutine.Start(sequence);
					return true;
				}
			}
		}
		else
		{
			PortDebug.LogWarning("Can't show dialog because it is not active");
		}

		return false;
	}

	public virtual IEnumerator ShowSequence()
	{
		gameObject.ShowUIInChildren(true, m_defaultTweenDuration);
		// TimedShowSequence fires OnShowStarted now and returns an iterator that waits the tween
		// duration before OnShowFinished.
		return TimedShowSequence(m_defaultTweenDuration);
	}

	public bool Hide()
	{
		if (gameObject != null && gameObject.activeInHierarchy)
		{
			_hideSequenceRoutine = _hideSequenceRoutine ?? new Quavolia.TrackedCoroutine(this);
			if (!_hideSequenceRoutine.IsRunning)
			{
				IEnumerator sequence = HideSequence();
				if (sequence != null && !_hideSequenceRoutine.IsRunning)
				{
					_hideSequenceRoutine.Start(sequence);
					return true;
				}
			}
		}

		return false;
	}

	public virtual IEnumerator HideSequence()
	{
		gameObject.ShowUIInChildren(false, m_defaultTweenDuration);
		return TimedHideSequence(m_defaultTweenDuration);
	}

	public virtual void SetData(object data)
	{
		// Base dialogs reject all data; subclasses that accept data override this.
		throw new ArgumentException("This DialogUI (\"" + name + "\") does not accept data of type " + data.GetType() + ".");
	}

	protected virtual void OnShowStarted()
	{
		Shown = true;
		Visible = true;

		if (_hideSequenceRoutine != null)
		{
			// Stops a hide in progress so that its OnHideFinished cannot clear Visible after this
			// show has begun.
			_hideSequenceRoutine.Stop();
		}

		if (onShowStarted != null)
		{
			onShowStarted(this);
		}
	}

	protected virtual void OnHideStarted()
	{
		Shown = false;
		FullyVisible = false;

		if (_showSequenceRoutine != null)
		{
			_showSequenceRoutine.Stop();
		}

		if (onHideStarted != null)
		{
			onHideStarted(this);
		}
	}

	protected virtual void OnShowFinished()
	{
		FullyVisible = true;

		if (onShowFinished != null)
		{
			onShowFinished(this);
		}
	}

	protected virtual void OnHideFinished()
	{
		Visible = false;

		if (onHideFinished != null)
		{
			onHideFinished(this);
		}
	}

	/// <summary>
	/// Kept as a separate iterator so the started callback in TimedShowSequence runs when that
	/// method is called, not on the first coroutine step.
	/// </summary>
	private IEnumerator TimedShowSequenceInternal(float duration) {
		yield return new WaitForSeconds(duration);
		OnShowFinished();
	}

	protected IEnumerator TimedShowSequence(float duration)
	{
		OnShowStarted();

        return TimedShowSequenceInternal(duration);
	}

	protected IEnumerator TimedHideSequenceInternal(float duration)
	{
		yield return new WaitForSeconds(duration);
		OnHideFinished();
	}

	protected IEnumerator TimedHideSequence(float duration)
	{
		OnHideStarted();

        return TimedHideSequenceInternal(duration);
	}

	protected IEnumerator ChildDialogShowSequenceInternal(IEnumerator sequence)
	{
		// Unity runs a yielded IEnumerator as a nested coroutine, so OnShowFinished waits until
		// the child's whole sequence ends.
		yield return sequence;
		OnShowFinished();
	}

	protected IEnumerator ChildDialogShowSequence(DialogUI child)
	{
		// The child's ShowSequence is built before this dialog's OnShowStarted, so with the
		// default child sequence the child's start events fire first.
		IEnumerator sequence = child.ShowSequence();
		OnShowStarted();

        return ChildDialogShowSequenceInternal(sequence);
	}

	protected IEnumerator ChildDialogHideSequenceInternal(IEnumerator sequence)
	{
		yield return sequence;
		OnHideFinished();
	}

	protected IEnumerator ChildDialogHideSequence(DialogUI child)
	{
		IEnumerator sequence = child.HideSequence();
		OnHideStarted();

		return ChildDialogHideSequenceInternal(sequence);
	}

}
