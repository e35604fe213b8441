/*
 * Refreshes the anchors of a serialized list of UIRect components through UpdateAnchors. It runs
 * when callers invoke it, or from OnEnable or Start as m_update selects; None leaves it to
 * callers. A null array is skipped, and so are null entries.
 */
using UnityEngine;

public class UIRectController : MonoBehaviour
{
    [SerializeField]
    private TimeToUpdate m_update;
    [SerializeField]
    private UIRect[] m_rects;

    public enum TimeToUpdate
    {
        None,
        OnEnable,
        OnStart
    }

    void OnEnable()
    {
        if (m_update == TimeToUpdate.OnEnable)
        {
            UpdateAnchors();
        }
    }

    void Start()
    {
        if (m_update == TimeToUpdate.OnStart)
        {
            UpdateAnchors();
        }
    }

    public void UpdateAnchors()
    {
        if (m_rects == null)
        {
            return;
        }

        for (int i = 0; i < m_rects.Length; i++)
        {
            if (m_rects[i] == null)
            {
                continue;
            }

            m_rects[i].UpdateAnchors();
        }
    }
}
