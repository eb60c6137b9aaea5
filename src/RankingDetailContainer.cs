/*
 * Fills one ranking row in two ways. The first Build takes a ready points value and a profile ID,
 * whose picture loads into avatarImage through FacebookAvatarLoaded. It shows a scout button when
 * a rival is given, and ScoutButtonTapped opens scouting for that rival. The second Build formats
 * a time, points or distance value and a gap for a team ranking, and highlights the player's team.
 * The two overloads stripe rows by index parity in opposite orders.
 */
using System;
using UnityEngine;
using TMPro;

public class RankingDetailContainer : MonoBehaviour
{
  public GameObject black;
  public GameObject grey;
  public GameObject blue;

  public UnityEngine.UI.Image avatarImage;
  public UnityEngine.UI.Image jerseyImage;
  public UnityEngine.UI.Image flagImage;

  public TextMeshProUGUI labelRanking;
  public TextMeshProUGUI labelRider;
  public TextMeshProUGUI labelTime;
  public TextMeshProUGUI labelGap;
  public Sprite defaultIcon;


  /// <summary>
  /// Kept from the first Build for ScoutButtonTapped; null hides the scout button.
  /// </summary>
  HeadToHeadRivalData rivalReference;
  [SerializeField]
  UnityEngine.UI.Button scoutButton;

  public void Build(int index, int rank, string teamName, int points, int jerseyId, string nationality, string faceboookId, HeadToHeadRivalData _rivalReference, bool highlight = false)
  {
    rivalReference = _rivalReference;

    if (scoutButton != null) {
      scoutButton.gameObject.SetActive(rivalReference != null);
    }


    if (blue != null) {
      blue.SetActive(highlight);
    }

    grey.SetActive(false);
    black.SetActive(false);

    // Odd rows are grey and even rows black. The blue highlight is added on top and does not
    // replace the stripe.
    if (index % 2 == 1)
    {
      grey.SetActive(true);
    }
    else
    {
      black.SetActive(true);
    }

    if (avatarImage != null && defaultIcon != null) {
      // The default icon is set first, so an earlier picture does not stay while the new one
      // loads.
      avatarImage.sprite = defaultIcon;
    }

    Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(faceboookId, FacebookAvatarLoaded);

    // A jersey ID of zero or less hides the jersey image and skips loading.
    jerseyImage.gameObject.SetActive(jerseyId > 0);
    if (jerseyId > 0)
    {
      TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", jerseyId.ToString());
    }

    flagImage.gameObject.SetActive(nationality != null && nationality != string.Empty);
    if (nationality != null && nationality != string.Empty)
    {
      TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality);
    }

    labelRanking.text = rank.ToString();
    labelRider.text = teamName;
    // int.MinValue shows as a dash instead of a number.
    labelTime.text = points <= int.MinValue ? "-" : points.ToString();
  }

  private void FacebookAvatarLoaded(Texture texture) {
    // Only a Texture2D result replaces the avatar; any other result leaves the default icon.
    if (texture != null && texture is Texture2D && avatarImage != null) {
      Texture2D tex = texture as Texture2D;
      avatarImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(tex.width, tex.height));
    }
  }

  public void Build(RankingController controller, int index, int rank, string name, TeamData team, string nationality, float timeOrPoints, float gap, bool displayAll, bool isPointsInsteadOfTime = false, bool isDistanceInsteadOfPoints = false)
  {
    blue.SetActive(false);
    grey.SetActive(false);
    black.SetActive(false);

    // The player team row is blue with no stripe. Other rows are grey at even indexes and black at
    // odd ones.
    if (team.IsPlayerTeam)
    {
      blue.SetActive(true);
    }
    else if (index % 2 == 0)
    {
      grey.SetActive(true);
    }
    else
    {
      black.SetActive(true);
    }

    labelRanking.text = rank.ToString();
    labelRider.text = name;

    // The jersey ID comes from the team's own jersey, then from its static data, then from the
    // player default.
    TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", team.Jersey != null ? team.Jersey.JerseyDataId.ToString() : team.StaticData != null ? team.StaticData.JerseyStaticDataReference.JerseyDataId.ToString() : Globals.PLAYER_DEFAULT_JERSEY_ID.ToString());

    flagImage.gameObject.SetActive(true);

    if (nationality == null || nationality == string.Empty)
    {
      flagImage.gameObject.SetActive(false);
    }
    else
    {
      TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality);
    }

    string timeString;
    if (isPointsInsteadOfTime)
    {
      // Points are rounded to a whole number. Distances show two decimals followed by the
      // localized suffix.
      timeString = timeOrPoints.ToString(isDistanceInsteadOfPoints ? "0.00 " + Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX") : "0");
    }
    else
    {
      TimeSpan time = TimeSpan.FromSeconds(timeOrPoints);
      // Days are folded into hours so long times do not wrap. For example, 90125 seconds gives
      // 25h02m05s.
      timeString = string.Format("{0}h{1:D2}m{2:D2}s", time.Hours + time.Days * 24, time.Minutes, time.Seconds);
    }

    labelTime.text = timeString;

    string gapString;

    // Plain points show the gap as a whole number, with 0 as a dash. Every other case reads the
    // gap as seconds.
    if (isPointsInsteadOfTime && !isDistanceInsteadOfPoints)
    {
      gapString = (gap == 0) ? "-" : gap.ToString("0");
    }
    else
    {
      TimeSpan gapTime = TimeSpan.FromSeconds(gap);
      int hours = gapTime.Hours + gapTime.Days * 24;
      gapString = string.Empty;

      if (gap == 0)
      {
        gapString = "-";
      }
      else if (hours <= 0)
      {
        gapString = gapString + "+" + string.Format("{0:D2}'{1:D2}''", gapTime.Minutes, gapTime.Seconds);
      }
      else
      {
        // At an hour or more, seconds are dropped; for example, 3725 seconds gives +1h02m.
        gapString = gapString + "+" + hours + "h" + string.Format("{0:D2}m", gapTime.Minutes);
      }
    }



    labelGap.text = gapString;
  }

  public void ScoutButtonTapped() {
    // Opens the scouting modal with the selected multiplayer team and the stored rival.
    ScreenManager.Instance.HeadToHeadScoutingModal.Setup(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam, rivalReference);
  }
}
