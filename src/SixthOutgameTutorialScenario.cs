using System.Collections.Generic;
using UnityEngine;
using Selrolor.TdF;
using Selrolor.Playlive.Entities;
using Selrolor;
using TdF.Player;
using TdF.ResourcesManagement;

public class SixthOutgameTutorialScenario: AbstractOutgameTutorialScenario
{
    [SerializeField]
    List<GameObject> objectsToDisable;

    bool boosterGiven = false;

    public override GlobalTutorialStep tutorialStep{
        get{
            return GlobalTutorialStep.OUTGAME_VI;
        }
    }


    protected new void Update(){
#if !DEBUGGING_DEVELOPMENT
        bool enableObjectsToDisable = false;

        switch( CurrentStep ){
        case 0:
            if( Singleton<PlayerInventory>.Instance.OwnedBoosters != null ){
                var boostrer = Singleton<PlayerInventory>.Instance.OwnedBoosters.Find( b => b.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL );
                if (boostrer != null && boostrer.Item != null && Singleton<PlayerInventory>.Instance.GetAmountOfItemsPlayerHas(boostrer.Item) > 1)
                {
					boosterGiven = true;
					GoToStep( 2 );
                }
            }
            break;
        case 1:
            var boosterData = Singleton<GameDataManager>.Instance.BoostersDataList.Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL);
            if( boosterData != null && boosterData.Active ){
                if( !ScreenManager.Instance.BuyBoosterPopup.gameObject.activeSelf )
                    ScreenManager.Instance.BuyBoosterPopup.Setup( boosterData );
            }else{
                Next();
            } 
            break;
        case 2:
            break;
        case 3:
            enableObjectsToDisable = true;
            if (ScreenManager.Instance.BuyBoosterPopup.gameObject.activeSelf)
                ScreenManager.Instance.BuyBoosterPopup.Close(null);
            if (!boosterGiven)
            {
                boosterGiven = true;
                BoosterStaticData boosterStaticData = Singleton<GameDataManager>.Instance.BoostersDataList.Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL);
                BoosterItem boosterItem = boosterStaticData != null ? Singleton<ItemDatabase>.Instance.GetBoosterItemsList().Find(b => b.BoosterType == boosterStaticData.BoosterType) : null;
                if (boosterItem != null)
                {
                    Helpers.ShowWaitingPopup(true);
                    ItemsCollection collection = new ItemsCollection();
                    collection.Add(boosterItem.label, (uint)boosterStaticData.Pack1Quantity);
                    Singleton<PlayerInventory>.Instance.AddItems(collection, success =>
                    {
                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        Helpers.ShowWaitingPopup(false);
                        Singleton<BoostersManager>.Instance.OnBoosterChanged();
                    }, ex =>
                    {
                        Debug.LogError("GiveTutorialBoostersError: " + (ex != null ? ex.ToString() : "(exception is null)"));
                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        Helpers.ShowWaitingPopup(false);
                    }, null);
                }
            }
            break;
        }

        if (objectsToDisable != null)
        {
            for (int i = 0; i < objectsToDisable.Count; i++)
            {
                if (objectsToDisable[i] != null)
                    objectsToDisable[i].SetActive(enableObjectsToDisable);
            }
        }
#endif
    }
}
