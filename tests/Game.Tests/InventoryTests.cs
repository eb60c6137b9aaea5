using System;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// Items the stand-in server grants to the player show up in PlayerInventory, read through
    /// ItemDatabase, as riders, bike parts and boosters.
    /// </summary>
    [Collection("Engine")]
    public class InventoryTests
    {
        [Fact]
        public void GrantedItemsShowUpAsRidersBikePartsAndBoosters()
        {
            string previousHome = Fresh("inventory");
            try
            {
                // The start logs in, loads the item database (ItemDatabaseLoading) and the player (PlayerLoading).
                Assert.True(StartScene.Run(StartScene.Build(), () => { }));
                Assert.DoesNotContain(7, PlayerInventory.Instance.BoughtCyclistsIds);

                Grant(new ItemsCollection { { "I_Cyclist_7", 1 }, { "I_BikePart_Frame_2", 3 }, { "Booster_3", 2 } });

                Assert.Contains(7, PlayerInventory.Instance.BoughtCyclistsIds);
                Assert.Equal(6, PlayerInventory.Instance.BoughtCyclistsIds.Count);
                BikePartItem frame = Assert.Single(PlayerInventory.Instance.GetBikePartsList(BikePartType.FRAME));
                Assert.Equal(2, frame.Level);
                Assert.Equal(3, PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.FRAME, 2));
                BoosterItem booster = Assert.Single(PlayerInventory.Instance.OwnedBoosters);
                Assert.Equal(BoosterType.BOOSTER_TYPE_3_TEAM_TRIAL, booster.BoosterType);
                Assert.Equal(2, PlayerInventory.Instance.GetAmountOfItemsPlayerHas(booster.Item));
            }
            finally
            {
                End(previousHome);
            }
        }
    }
}
