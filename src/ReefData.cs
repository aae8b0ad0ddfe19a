/*
 * Pairs a reef id with a Unity TextAsset, both set through serialization.
 */
using System;
using UnityEngine;

[Serializable]
public class ReefData
{
    public string m_reefId;
    public TextAsset m_reefInfo;
}
