/*
 * Fills the shop's content list with promotions that are still running and then shows a
 * notification icon for promotions not yet seen. Awake adds the promotions once; each OnEnable
 * adds any new ones, marks every current promotion as seen, and shows the empty label when there
 * is nothing to show. combinedPromotionsAdded records each instantiated entry so that the same
 * promotion is not added twice.
 */
using GameAnalyticsSDK;

using System;
using System.Collections.Generic;
using Selrolor.TdF;
using UnityEngine;
using UnityEngine.UI;

public class MoraleItemsShop : MonoBehaviour
{
    [SerializeField] private GameObject combinedPromotionPrefab = null;
    [SerializeField] private Transform contentParent = null;
    [SerializeField] private GameObject noItemsLabel = null;
    [SerializeField] private GameObject notificationIcon = null;

    /// <summary>
    /// Grows across enables and is never cleared, so entries stay in place after their promotion
    /// ends.
    /// </summary>
    private List<CombinedPromotionInShop> combinedPromotionsAdded = new List<CombinedPromotionInShop>();

    private void Awake()
    {
        Setup();
    }

    private void OnEnable()
    {
        AddPromotionIfNeeded( true );

        // The empty label is shown only when no entry has ever been added.
        if( noItemsLabel != null ) noItemsLabel.SetActive( combinedPromotionsAdded == null || !( combinedPromotionsAdded.Count > 0 ) );
    }

    private void OnDisable()
    {
        // Deactivating itself here means the shop stays off when a parent is re-enabled, until
        // something activates it again.
        this.gameObject.SetActive( false );
    }

    private void Setup()
    {
        AddPromotionIfNeeded();
    }

    public void ShopRefreshed()
    {
        ShowPromotionNotificationIfNeeded();
    }

    private void ShowPromotionNotificationIfNeeded(bool enteringScreen = false)
    {
        bool any = ((TDFScreenManager)ScreenManager.Instance).topUI.AnyPromotionOngoingButNotSeen();

        // The icon is never shown while entering the screen, since entering marks the promotions
        // as seen.
        if( notificationIcon != null ) notificationIcon.SetActive( any && !enteringScreen );
    }

    private void AddPromotionIfNeeded(bool enteringScreen = false)
    {
        if( Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions != null )
        {
            for ( int i = 0; i < Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Count; i++ )
            {
                PromotionData promotionData = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions[i];

                // Main morality day promotions are skipped, as are those whose end time has
                // already passed.
                if( promotionData.StaticData.Type == PromotionType.MAIN_MORALITY_DAY ) continue;

                if( promotionData.PromotionEndTime > ServerTime.Now )
                {
                    // Duplicates are found by comparing the stored PromotionData with ==.
                    if( combinedPromotionsAdded.Find( p => p.PromotionData == promotionData ) == null )
                    {
                        CombinedPromotionInShop combinedPromoGO = Instantiate( combinedPromotionPrefab, contentParent ).GetComponent<CombinedPromotionInShop>();
                        // Each new entry is moved to the top of the list, so the latest additions
                        // appear first.
                        combinedPromoGO.transform.SetAsFirstSibling();
                        combinedPromoGO.Setup( promotionData );
                        combinedPromotionsAdded.Add( combinedPromoGO );
                    }
                }
            }
        }

        // Runs before the seen flags are set below, so the check still sees promotions that are
        // unseen at this point.
        ShowPromotionNotificationIfNeeded(enteringScreen);

        if ( enteringScreen && Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions != null )
        {
            for ( int i = 0; i < Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Count; i++ )
            {
                Singleton<GameDataManager>.Instance.PromotionHistory.SetGenericPromotionSeen( Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions[i].StaticData.Type, true );
            }
        }

        // Moves the content far off to the right on x while keeping it active.
        contentParent.position = new Vector3( 10000f, contentParent.position.y, contentParent.position.z );
    }
}
