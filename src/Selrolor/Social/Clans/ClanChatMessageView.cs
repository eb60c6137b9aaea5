/*
 * Fills one clan chat row from a ClanChatMessageData. SetData chooses between three kinds of row:
 * a centered line with no sender (empty Member), a purchase notice (IsIAP: title hidden, special
 * icon shown), and a member message. It then sizes the row and styles it as either the player's
 * own message or another sender's. GetTimeAgo builds the localized relative-time label for member
 * messages and reads the local clock once per SetData call.
 */
using DG.Tweening;
using System;
using TMPro;
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
    public class ClanChatMessageView : MonoBehaviour
    {
        /// <summary>
        /// Base row height. SetData adds one unit per message character, so a 30-character message
        /// gives 220 and a null message stays at 190.
        /// </summary>
        private const int MEMBER_MESSAGE_SMALL_HEIGHT = 190;

        [SerializeField]
        private GameObject specialIconParent;

        [SerializeField]
        private LayoutElement layout;

        [SerializeField]
        private RectTransform titleContainer;

        [SerializeField]
        private TextMeshProUGUI title;

        [SerializeField]
        private TextMeshProUGUI message;

        [SerializeField]
        private TextMeshProUGUI timeAgo;

        [SerializeField]
        private RectTransform timeAgoContainer;

        [SerializeField]
        private Image chatMainBG;

        [SerializeField]
        private Sprite myMessageSprite;

        [SerializeField]
        private Sprite notMyMessageSprite;

        public void SetData(ClanChatMessageData data)
        {
            if (string.IsNullOrEmpty(data.Member))
            {
                titleContainer.gameObject.SetActive(false);
                timeAgoContainer.gameObject.SetActive(false);
                message.alignment = TextAlignmentOptions.Center;
            }
            else
            {
                titleContainer.gameObject.SetActive(!data.IsIAP);
                title.text = data.IsMine ? Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_YOU") : data.Member;
                timeAgoContainer.gameObject.SetActive(true);
                timeAgo.text = GetTimeAgo(data.CreationTime);
                message.alignment = TextAlignmentOptions.Left;
            }

            if (specialIconParent != null)
            {
                specialIconParent.SetActive(data.IsIAP);
            }

            layout.preferredHeight = data.Message != null ? MEMBER_MESSAGE_SMALL_HEIGHT + data.Message.Length : MEMBER_MESSAGE_SMALL_HEIGHT;

            // Purchase notices are styled as another sender's message even when IsMine is set, so
            // they get the other-sender sprite, white text and the mirrored layout.
            if (data.IsMine && !data.IsIAP)
            {
                title.alignment = TextAlignmentOptions.Right;
                timeAgo.alignment = TextAlignmentOptions.Left;
                chatMainBG.sprite = myMessageSprite;
                message.color = Color.black;
            }
            else
            {
                title.alignment = TextAlignmentOptions.Left;
                timeAgo.alignment = TextAlignmentOptions.Right;
                chatMainBG.sprite = notMyMessageSprite;
                message.color = Color.white;
            }

            message.text = data.Message;
            // Both scales flip together. For other senders the great-grandparent container is
            // mirrored on X. The message text sits beneath that container, so its own -1 cancels
            // the mirror and the text still reads left to right.
            message.transform.localScale = new Vector3(data.IsMine && !data.IsIAP ? 1 : -1, 1, 1);
            message.transform.parent.parent.parent.localScale = new Vector3(data.IsMine && !data.IsIAP ? 1 : -1, 1, 1);
        }

        private string GetTimeAgo(DateTime creationTime)
        {
            var timeAgo = string.Empty;
            // Whole units come from truncating casts. 59 minutes reads as 59 minutes, 90 minutes
            // skips the first branch and reads as 1 hour, and 30 hours reads as 1 day.
            var time = DateTime.Now.Subtract(creationTime);

            if (time.TotalHours < 1)
            {
                timeAgo = string.Format("{0} {1}", (int)time.TotalMinutes, Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_MINUTES"));
            }
            else if (time.TotalDays < 1)
            {
                timeAgo = string.Format("{0} {1}", (int)time.TotalHours, Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_HOURS"));
            }
            else
            {
                timeAgo = string.Format("{0} {1}", (int)time.TotalDays, Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_DAYS"));
            }

            // The result is prefix, then count with unit, then postfix, separated by spaces; only
            // the postfix is trimmed.
            return string.Format("{0} {1} {2}", Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_TIME_AGO_PREFIX"), timeAgo, Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_TIME_AGO_POSTFIX").Trim());
        }
    }
}
