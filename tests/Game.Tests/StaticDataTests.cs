/*
 * Loads the game's static data the way the start scene chains its steps. First comes FilesLoading,
 * whose group downloader holds a single spreadsheet downloader over every JSON file in
 * data/Spreadsheets. Only once that step reports full progress and the spreadsheets are flagged as
 * loaded does StaticDataLoading run, filling GameDataManager from what was downloaded. Both steps
 * are coroutines driven by EngineLoop and polled through LoadingProgress, since their callbacks
 * are left empty. The assertions then spot-check the tables, and the links between them, against
 * the values in data/.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TdF.ResourcesManagement;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

using System.Reflection;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.TdF;
using TdF.Loaders.Behaviours;
using TdF.Localization;
using TdF.ResourcesManagement.Loading;

namespace Game.Tests
{
    /// <summary>
    /// The static-data tables of data/ as the game reads them: through the files step
    /// GameDataManager.Load fills every table.
    /// </summary>
    [Collection("Engine")]
    public class StaticDataTests
    {
        [Fact]
        public void StaticDataLoadingFillsEveryTableFromData()
        {
            Fresh("staticdata");

            // The start scene's part: the SDK, and the files step with its spreadsheet downloader
            // listing every spreadsheet of data/ (served by the stand-in server).
            new GameObject("PlayliveSDK").AddComponent<PlayliveSDK>();
            var files = new GameObject("FilesLoading");
            PlayliveSpreadsheetDownloader spreadsheets = files.AddComponent<PlayliveSpreadsheetDownloader>();
            // File names are taken without their extension, so X.json is listed as X.
            spreadsheets.SetFilesToDownload(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", "Spreadsheets"), "*.json")
                .Select(f => Path.GetFileNameWithoutExtension(f)).ToList());
            PlayliveFileGroupDownloader group = files.AddComponent<PlayliveFileGroupDownloader>();
            // The group's downloader list is private, so it is set by reflection; the group then
            // holds the spreadsheet downloader and nothing else.
            typeof(PlayliveFileGroupDownloader).GetField("downloaders", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(group, new List<PlayliveFileDownloader> { spreadsheets });
            FilesLoading filesStep = files.AddComponent<FilesLoading>();
            filesStep.groupDownloader = group;
            filesStep.StartCoroutine(filesStep.LoadingProcess(b => { }, (b, e) => { }));
            // The static step must not start before this point, because it reads the tables this
            // step downloads, and SpreadsheetsLoaded confirms they are in.
            Assert.True(EngineLoop.RunUntil(() => filesStep.LoadingProgress >= 1f, 2000));
            Assert.True(DownloadedSpreadsheetData.SpreadsheetsLoaded);

            StaticDataLoading step = new GameObject("StaticDataLoading").AddComponent<StaticDataLoading>();
            step.StartCoroutine(step.LoadingProcess(b => { }, (b, e) => { }));
            Assert.True(EngineLoop.RunUntil(() => step.LoadingProgress >= 1f, 10));

            GameDataManager data = GameDataManager.Instance;
            Assert.True(data.isStaticDataLoaded);
            Assert.True(data.StaticDataLoadedCorrectly);

            // Teams are linked to their riders and jersey, and riders back to their team.
            TeamStaticData team = data.TeamsStaticDataList[0];
            Assert.Equal("Team Azur", team.Name);
            Assert.Equal(5, team.CyclistsStaticDataReferencesList.Count);
            // Same checks identity: the rider's team reference is this very team object and not an
            // equal copy.
            Assert.Same(team, team.CyclistsStaticDataReferencesList[0].TeamStaticDataReference);
            Assert.Equal(1, team.JerseyStaticDataReference.JerseyDataId);
            Assert.True(data.CyclistsStaticDataList.Count > 30);
            Assert.True(data.CyclistsStaticDataList[0].StatFlatEase > 0);

            // The career: competitions with their stages, names localized from the downloaded table.
            CompetitionStaticData tour = data.CareerStaticData.Competitions[0];
            Assert.Equal(3, data.CareerStaticData.Competitions.Count);
            Assert.Equal("Tour of Italy", tour.Name);
            Assert.Equal(4, tour.NumberOfEtapes);
            Assert.Equal("Tour of Italy - Stage 1", tour.EtapeStaticDataList[0].Name);
            Assert.Equal(WeatherType.RAIN, tour.EtapeStaticDataList[2].WeatherConfigReference.WeatherType);
            Assert.Equal("Stage", LocalizationManager.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE"));

            // A stage's gates come from its map in data/Resources.
            EtapeStaticData mountain = tour.EtapeStaticDataList[2];
            // Loads the stage's gates and raw tile data from its map; the checks below read what
            // this call loaded.
            SaveHelper.LoadStaticEtapeGatesAndMessages(mountain);
            Assert.Contains(mountain.EtapeGatesStaticData, g => g.IsMountainGate());
            // With 150 raw tiles the indices run from 0 to 149, so the last gate sits on the map's
            // last tile.
            Assert.Equal(149, mountain.LastGateStaticData.TilePosition);
            Assert.Equal(150, mountain.RawData.Length);

            // Events, rewards, upgrades and the balance values.
            Assert.Equal(100, data.LevelStaticData.ExpRequiredForNextLevel[0]);
            Assert.Equal(200, data.LevelStaticData.GetSoftCurrencyRewardForLevel(1));
            Assert.Equal("WEEKLY_1", data.WeeklyEventStaticDataList[0].EventID);
            Assert.Equal(3, data.WeeklyEventStaticDataList[0].YellowJerseyRewards.Length);
            Assert.Equal("ONEDAY_1", data.OneDayEventsStaticDataList[0].EventID);
            // Integer division: a pack-4 soft reward anywhere from 1000 to 1199 gives 5.
            Assert.Equal(5, data.BikePartsEventsStaticDataList[0].GetPackReward(4).SoftReward / 200);
            Assert.Equal(7, data.DailyRewardsList.Count);
            Assert.Equal(8, data.WheelOfFortuneConfigs[0].RewardsList.Count);
            Assert.Equal(1, data.PromotionsStaticDataList[0].PromotionTriggerStaticDataReferenceList[0].TriggerId);
            Assert.Equal(4, data.StaffLevelingDataList.Count);
            Assert.Equal(8, data.RiderUpgradeRequirementsList.Count);
            Assert.Equal(8, data.BikeUpgradeRequirementsList.Count);
            Assert.Equal(10, data.TourTicketStaticData.MaxTickets);
            Assert.Equal(5, data.TutorialsStaticDataList.Count);
            Assert.Equal("bronze", data.LeagueStaticDataList[0].LeagueInternalName);
            // The simple-data entry, read with -1 as the default for a missing key, must agree
            // with the head-to-head table's rematch count.
            Assert.Equal(6, data.GetSimpleDataInt("one_on_one_rematches_count", -1));
            Assert.Equal(6, data.HeadToHeadStaticData.RemachesCount);
            // 30240 minutes is 21 days.
            Assert.Equal(30240, data.ClanMarketTimeLimitations.minutesAfterDonationsVanishes);
            Assert.Equal(9, data.AvailableEnvironments.Count);
            // The loop is reset so the coroutines started here don't run on into later tests.
            EngineLoop.Reset();
        }
    }
}
