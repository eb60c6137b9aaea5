using System.Collections.Generic;
using Selrolor.TdF;
using UnityEngine;

/// <summary>
/// The weather tab of team management: one card per weather type that can be upgraded.
/// </summary>
public class WeatherTabController : MonoBehaviour
{
    [SerializeField]
    private GameObject weatherCardPrefab;

    [SerializeField]
    private RectTransform cardsParent;

    private List<WeatherCardView> cardList;

    private void Start()
    {
        // The leveling data may arrive later; Refresh then builds the cards.
        Singleton<ServiceLocator>.Instance.Weather.LoadLevelingStaticData(Refresh);
    }

    public void Refresh()
    {
        Build();
        for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].Refresh();
        }
    }

    private void Build()
    {
        if (cardList != null && cardList.Count > 0)
        {
            return;
        }
        cardList = new List<WeatherCardView>();
        List<WeatherLevelingData> levelingDataList = Singleton<ServiceLocator>.Instance.Weather.GetLevelingDataList();
        if (levelingDataList == null || weatherCardPrefab == null)
        {
            return;
        }
        for (int i = 0; i < levelingDataList.Count; i++)
        {
            WeatherCardView card = Instantiate(weatherCardPrefab, cardsParent).GetComponent<WeatherCardView>();
            card.BuildCard(levelingDataList[i]);
            cardList.Add(card);
        }
    }
}
