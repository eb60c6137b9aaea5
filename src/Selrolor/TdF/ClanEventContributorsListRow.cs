/*
 * Fills one contributor row with the name, rank and points as text, a small flag sprite and a
 * profile picture. The picture starts as the default sprite and anchor. It is replaced
 * asynchronously when a usable Facebook id is given. Rows with zero or fewer points are drawn at
 * half opacity.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using TdF.Player;
using Selrolor;

namespace Selrolor.TdF{
public class ClanEventContributorsListRow : MonoBehaviour{

    [SerializeField] private Image pictureImage;
    [SerializeField] private Sprite defaultPicture;
    [SerializeField] private Vector2 fbPictureAnchor;
    [SerializeField] private Vector2 defaultPictureAnchor;
    [SerializeField] private TextMeshProUGUI rankLabel;
    [SerializeField] private TextMeshProUGUI memberNameLabel;
    [SerializeField] private Image flagImage;
    [SerializeField] private TextMeshProUGUI pointsLabel;

    public void Setup(string playerName, int rank, int points, string nationality, string facebookId){
        memberNameLabel.text = playerName;
        rankLabel.text = rank.ToString();
        pointsLabel.text = points.ToString();
        // A nationality that is null or only one character long falls back to the "FRANCE" flag.
        SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", (nationality != null && nationality.Length > 1) ? nationality : "FRANCE", false, false);

        // The default picture, anchor and zero offset are set before any download, so the row
        // shows a picture even if the load never calls back.
        pictureImage.sprite = defaultPicture;
        pictureImage.rectTransform.anchorMax = defaultPictureAnchor;
        pictureImage.rectTransform.anchoredPosition = Vector2.zero;

        // An id shorter than two characters is treated as having no Facebook account.
        if(facebookId != null && facebookId.Length > 1){
            Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(facebookId, (Texture texture) => {
                // The callback can run after the row has been destroyed, and Unity's null check on
                // the image then skips the update.
                if(pictureImage != null){
                    HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, pictureImage);

                    pictureImage.rectTransform.anchorMax = fbPictureAnchor;
                    pictureImage.rectTransform.anchoredPosition = Vector2.zero;
                }
            });
        }

        
        // Non-positive points, which include members not found in the event, set every label and
        // image to white at 50% alpha.
        if(points <= 0){
            Color c = new Color(1, 1, 1, 0.5f);
            memberNameLabel.color = c;
            rankLabel.color = c;
            pointsLabel.color = c;
            pictureImage.color = c;
            flagImage.color = c;
        }
        
    }


}

}
