/*
 * Holds the UI references for one matchmaking table row and the row background colours: opaque
 * blue, opaque red, translucent black and fully transparent, the last two used for alternating
 * rows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MatchmakingElement : MonoBehaviour
{
    public Image backgroundImage;
    public TextMeshProUGUI typeName;
    public TextMeshProUGUI teamName;
    public TextMeshProUGUI rating;
    public TextMeshProUGUI bikeLvl;

    public Image jersey;
    public Image flag;

    public static readonly Color32 myTeamBackground = new Color32(0, 77, 183, 255);
    public static readonly Color32 rivalTeamBackground = new Color32(183, 0, 0, 255);
    public static readonly Color32 oddTeamBackground = new Color32(0,0,0,150);
    public static readonly Color32 pairTeamBackground = new Color32(0,0,0,0);
}
