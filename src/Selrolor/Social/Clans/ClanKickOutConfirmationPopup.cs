/*
 * Fills a kick-out confirmation popup with a member's name and trophy count and shows it by
 * activating its GameObject. Close hides it again by deactivating that object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.Social.Clans
{
	public class ClanKickOutConfirmationPopup : MonoBehaviour
	{
        [SerializeField]
        private TextMeshProUGUI playersName = null;
        [SerializeField]
        private TextMeshProUGUI playersFans = null;

        public void Setup(ClanMemberInfo memberInfo)
        {
            playersName.text = memberInfo.MemberName;
            playersFans.text = memberInfo.TrophyCount.ToString();
            this.gameObject.SetActive(true);
        }

        public void Close()
        {
            this.gameObject.SetActive(false);
        }
	}
}
