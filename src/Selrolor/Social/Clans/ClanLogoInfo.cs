/*
 * Pairs a logo ID, fixed at construction, with its sprite, which can be replaced later.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class ClanLogoInfo
    {
        public ClanLogoInfo(int _id, Sprite _logo)
        {
            ID = _id;
            Logo = _logo;
        }

        public int ID
        {
            get;
            private set;
        }

        public Sprite Logo
        {
            get;
            set;
        }
    }
}
