/*
 * One member row. SetData shows rank, name and trophies, styles the top member, and wires a click
 * that reports the member through onClanMemberClick. When kick-out is allowed and the member is in
 * the viewer's own clan, other members get a kick-out button that opens the confirmation popup. A
 * confirmed kick swaps the button for a pending image.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
    [RequireComponent(typeof(Button))]
    public class ClanMemberListElementView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI memberRank;
        [SerializeField]
        private TextMeshProUGUI memberName;
        [SerializeField]
        private TextMeshProUGUI memberTrophyCount;
        [SerializeField]
        private Image myImage;
        [SerializeField]
        private Sprite withStrokePanel;
        [SerializeField]
        private Sprite  noStrokePanel;
        [SerializeField]
        private Color bestPlayerColor;

        private Button memberDetailButton;

        private ClanMemberInfo clanMember;

        private Action<ClanMemberInfo, Action<bool>> _openKickOutConfirmationPanel;

        public static Action<Action> GetListOfKickedOut;

        public Action<ClanMemberInfo> onClanMemberClick;

        [SerializeField]
        private Button kickOutButton;

        [SerializeField]
        private Image pendingKickImage;

        private ClanMemberInfo membersInfo;

        private void Awake()
        {
            // Cached here. SetData checks it for null, and when it is null no click listener is
            // added.
            memberDetailButton = GetComponent<Button>();
        }

        private void OnClanMebmerClick()
        {
            if (onClanMemberClick != null)
                onClanMemberClick(clanMember);
        }

        private void OnDisable()
        {
            // The click listener is added back only by SetData.
            memberDetailButton.onClick.RemoveListener(OnClanMebmerClick);
        }

        public void SetData(string _clanID, ClanMemberInfo _clanMemberListElement, bool enableKickOutOptions, Action<ClanMemberInfo,Action<bool>> openKickOutConfirmationPanel)
        {
            _openKickOutConfirmationPanel = openKickOutConfirmationPanel;
            membersInfo = _clanMemberListElement;
            // MemberRank is zero-based, so rank 0 shows as "1".
            memberRank.text = (_clanMemberListElement.MemberRank + 1).ToString();
            memberName.text = _clanMemberListElement.MemberName;
            memberTrophyCount.text = _clanMemberListElement.TrophyCount.ToString();
            clanMember = _clanMemberListElement;

            if (memberDetailButton != null)
            {
                memberDetailButton.onClick.RemoveAllListeners();
                memberDetailButton.onClick.AddListener(OnClanMebmerClick);
            }

            // Rank 0 gets the stroke sprite and the best-player name color. Other ranks get the
            // plain sprite and their image alpha set to 0.5, keeping RGB.
            if (_clanMemberListElement.MemberRank == 0)
            {
                myImage.sprite = withStrokePanel;
                memberName.color = bestPlayerColor;
            }
            else
            {
                myImage.sprite = noStrokePanel;
                var colorToEdit = myImage.color;
                myImage.color = new Color(colorToEdit.r, colorToEdit.g, colorToEdit.b, 0.5f);
            }
            
            // Kick controls are set only for members of the viewer's own clan. Otherwise the kick
            // button and pending image keep their prefab state.
            if(enableKickOutOptions && _clanMemberListElement.ClanID.Equals(ClanSystem.myClansID))
            {
               ManageKickoutAndPendingStates();
            }
        }

        private void ManageKickoutAndPendingStates()
        {
            // The viewer's own row hides both controls, so there is no button to kick oneself.
            if (ClanSystem.myID.Equals(membersInfo.MemberID))
            {
                kickOutButton.gameObject.SetActive(false);
                pendingKickImage.gameObject.SetActive(false);
            }
            else
            {
                kickOutButton.gameObject.SetActive(true);
                kickOutButton.onClick.RemoveAllListeners();
                kickOutButton.onClick.AddListener(OnKickOutPressed);
                pendingKickImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// True when the list is null or lacks the member's ID.
        /// </summary>
        private bool NotOnTheKickoutList(List<string> idsOfKicked, ClanMemberInfo member)
        {
            if (idsOfKicked == null || !idsOfKicked.Contains(member.MemberID))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnKickOutPressed()
        {
            if (_openKickOutConfirmationPanel != null)
            {
                // The popup gets WasKickedOut as its result callback.
                _openKickOutConfirmationPanel(membersInfo, WasKickedOut);
            }
        }

        private void WasKickedOut(bool wasKickedOut)
        {
            // A false result leaves the button in place so the kick can be tried again.
            if (wasKickedOut)
            {
                kickOutButton.gameObject.SetActive(false);
                pendingKickImage.gameObject.SetActive(true);
            }
        }
    }
}
