/*
 * Shows a clan's members as rows in the ScrollRect content, built by SetData from a member list.
 * Each row gets the kick-out permission and the confirmation popup callback. Clicking a row opens
 * the member profile view for that member and clan.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Selrolor.UI;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
    [RequireComponent(typeof(ScrollRect))]
    public class ClanMemberListController : MonoBehaviour
    {
        [SerializeField]
        private ClanMemberListElementView memberListElementPrefab;

        [Inject]
        private IClanInfoGetter ClanInfo { get; set; }

        private ScrollRect _scroll;
        private string clanID = string.Empty;

        /// <summary>
        /// Looks up the ScrollRect once and caches it; RequireComponent keeps one on the object.
        /// </summary>
        ScrollRect Scroll
        {
            get
            {
                if (_scroll == null)
                    _scroll = GetComponent<ScrollRect>();
                return _scroll;
            }
        }
        

        private List<ClanMemberListElementView> membersRowsList = new List<ClanMemberListElementView>();

        /// <summary>
        /// Earlier rows are destroyed and removed from membersRowsList, and a fresh row is
        /// instantiated for every member on each call.
        /// </summary>
        public void SetData(string _clanID, List<ClanMemberInfo> _memberList, Action<ClanMemberInfo, Action<bool>> openKickoutConfirmationPopup)
        {
            clanID = _clanID;
            var kickoutOptionsAvailable = CanKickOutMembers();
            // The template is activated so the clones start active, then deactivated again at the
            // end so the template itself stays hidden.
            memberListElementPrefab.gameObject.SetActive(true);
            for (var e = 0; e < membersRowsList.Count; e++)
            {
                // Unsubscribing before destroying removes this controller's handler from the old
                // row.
                membersRowsList[e].onClanMemberClick -= OnClanMemberDetailClick;
                Destroy(membersRowsList[e].gameObject);
            }
            membersRowsList.Clear();

            for (var i = 0; i < _memberList.Count; ++i)
            {
                var clanMemberListElementView = Instantiate(memberListElementPrefab);
                clanMemberListElementView.onClanMemberClick += OnClanMemberDetailClick;
                clanMemberListElementView.SetData(_clanID, _memberList[i], kickoutOptionsAvailable, openKickoutConfirmationPopup);
                // Passing false keeps the prefab's local layout under the content transform.
                clanMemberListElementView.transform.SetParent(Scroll.content, false);
                membersRowsList.Add(clanMemberListElementView);
            }

            memberListElementPrefab.gameObject.SetActive(false);
        }

        private void OnClanMemberDetailClick(ClanMemberInfo _clanMember)
        {
            ClanSystem.LoadMemberAndClanView(ClanView.MemberProfile, true, _clanMember.MemberID, _clanMember.ClanID);
        }

        /// <summary>
        /// True only for the clan owner, and only when the previous view is Chat or the current
        /// view is Progress; &amp;&amp; binds tighter than ||.
        /// </summary>
        private bool CanKickOutMembers()
        {
            return (ClanSystem.clanOwner && ClanSystem.PreviousView == ClanView.Chat || ClanSystem.clanOwner && ClanSystem.CurrentView == ClanView.Progress);
        }
    }
}
