using System;
using UnityEngine;

public class CAnimList : MonoBehaviour
{
    [Serializable]
    public class CAnimInfo
    {
        public string m_Name;
        /// <summary>
        /// These text fields start empty, not null, when an entry is built in code.
        /// </summary>
        public string m_Info = string.Empty;
        public string m_Speed = string.Empty;
        public string m_Author = string.Empty;

        public AnimationClip m_Strike;
        public AnimationClip m_Acceleration;

        public bool m_Hidden;
    }

    public CAnimInfo[] m_List;
}
