/*
 * Decides from comparison flags whether an existing local file should be used instead of the
 * remote one.
 */
using UnityEngine;

public class RemoteFileVersionStatus
{
    public bool m_isEqual;
    public bool m_localExists;

    public bool m_remoteExists = true;

    public bool LocalShouldBeUsed
    {
        get { return (!m_remoteExists || m_isEqual) && m_localExists; }
    }
}
