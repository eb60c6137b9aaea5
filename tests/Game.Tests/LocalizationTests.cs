using TdF.Localization;
using TdF.Player;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The texts the code asks for by key come from the localization table read at the start.
    /// </summary>
    [Collection("Engine")]
    public class LocalizationTests
    {
        [Fact]
        public void ANewTeamIsNamedFromThePrefixTextAndALanguageChangeSwitchesTheTable()
        {
            Started("loc");

            // PlayerProfile names a team without a name from ID_NAME_PREFIX and the digits of its id.
            string digits = PlayerProfile.Instance.GetProfile().Id.Substring(8);
            Assert.Equal("TEAM" + digits, PlayerProfile.Instance.UniqueTeamName);

            LocalizationManager.Instance.ChangeLanguage(Language.FRENCH);
            Assert.Equal("Téléchargement des données...", LocalizationManager.Instance.GetLocalizedString("ID_LOADING_STEP_FILES"));
            Assert.Equal("Victories: {1}", LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_VICTORIES"));
            EngineLoop.Reset();
        }

        // A label hidden while the language changes shows the new language when shown again.
        [Fact]
        public void ALabelHiddenDuringALanguageChangeShowsTheNewLanguageWhenShownAgain()
        {
            Started("loc-label");
            GameObject holder = Inactive("Label");
            UnityEngine.UI.Text text = holder.AddComponent<UnityEngine.UI.Text>();
            LocalizedText label = holder.AddComponent<LocalizedText>();
            StartScene.SetField(label, "label", text);
            StartScene.SetField(label, "stringKey", "ID_LOADING_STEP_FILES");
            holder.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Equal("Downloading data...", text.text);

            holder.SetActive(false);
            LocalizationManager.Instance.ChangeLanguage(Language.FRENCH);
            holder.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Equal("Téléchargement des données...", text.text);
            EngineLoop.Reset();
        }
    }
}
