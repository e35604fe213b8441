/*
 * Updates the positions of a serialized list of UIAnchor components. Callers can run UpdateAnchors
 * directly, or it runs once from OnEnable or Start depending on m_update; with None, only callers
 * trigger it. A null array is skipped, and so are null entries.
 */
using UnityEngine;

public class UIAnchorController : MonoBehaviour
{
    [SerializeField]
    private TimeToUpdate m_update;
    [SerializeField]
    private UIAnchor[] m_anchors;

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
        if (m_anchors == null)
        {
            return;
        }

        for (int i = 0; i < m_anchors.Length; i++)
        {
            if (m_anchors[i] == null)
            {
                continue;
            }

            m_anchors[i].UpdateAnchorPosition();
        }
    }
}
