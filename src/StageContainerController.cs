/*
 * Fills one stage page from an EtapeData. buildStage stores the stage, its competition type and
 * its objective, marks it completed when asked, and Refresh writes the number, name, route and
 * rounded distance into the labels. PrepareGatesData rebuilds the gate rows from the stage's
 * static gate list, and PlayContentReplaceAnimation wraps a content swap in a short fade out and
 * back in. setLock and setComplete drive the lock and completed overlays.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// The stage page of the stages screen: number, name, route and distance of the stage, its lock
/// or completed state, and one row per gate on the way.
/// </summary>
public class StageContainerController : MonoBehaviour
{
	public StagesScreen stageScreen;

	[SerializeField]
	private TextMeshProUGUI stageNumberLabel;
	[SerializeField]
	private TextMeshProUGUI stageNameLabel;
	[SerializeField]
	private TextMeshProUGUI routeLabel;
	[SerializeField]
	private TextMeshProUGUI distanceLabel;
	[SerializeField]
	private GameObject lockParent;
	[SerializeField]
	private GameObject completeParent;
	[SerializeField]
	private GameObject tutorialGlow;
	[SerializeField]
	private CanvasGroup contentCanvasGroup;
	[SerializeField]
	private StageDetailController gateRowPrefab;
	[SerializeField]
	private RectTransform gateRowsParent;

	/// <summary>
	/// These are set only by buildStage; until then Refresh and PrepareGatesData draw nothing.
	/// </summary>
	private EtapeData currentEtapeData;
	private CompetitionType competitionType;
	private EtapeObjectivesData objective;
	private bool completed;
	/// <summary>
	/// Holds the rows this page created; PrepareGatesData destroys them all before building new
	/// ones, so calling it twice leaves no duplicates.
	/// </summary>
	private readonly List<StageDetailController> gateRows = new List<StageDetailController>();

	public EtapeObjectivesData Objective
	{
		get { return objective; }
	}

	public EtapeData GetCurrentEtapeData()
	{
		return currentEtapeData;
	}

	/// <summary>
	/// Fades the old content out, runs the change, and fades the new content in; on a screen
	/// change the content is replaced at once.
	/// </summary>
	public void PlayContentReplaceAnimation(Action replace, bool screenChange)
	{
		// With no CanvasGroup, or on a screen change, the swap runs at once without any fade.
		if (contentCanvasGroup == null || screenChange)
		{
			replace();
			return;
		}
		// Kills any fade still running, so a new call starts from the current alpha instead of
		// running alongside the earlier fade.
		contentCanvasGroup.DOKill();
		contentCanvasGroup.DOFade(0f, 0.15f).OnComplete(delegate
		{
			replace();
			contentCanvasGroup.DOFade(1f, 0.15f);
		});
	}

	/// <summary>
	/// Locking or unlocking always clears the completed state and overlay, so call setComplete
	/// afterwards to show a completed stage.
	/// </summary>
	public void setLock(bool locked)
	{
		if (lockParent != null)
		{
			lockParent.SetActive(locked);
		}
		completed = false;
		if (completeParent != null)
		{
			completeParent.SetActive(false);
		}
	}

	public void setComplete()
	{
		completed = true;
		if (completeParent != null)
		{
			completeParent.SetActive(true);
		}
	}

	public void buildStage(int number, EtapeData etapeData, CompetitionType _competitionType, int competitionRawType, bool _completed, EtapeObjectivesData _objective)
	{
		currentEtapeData = etapeData;
		competitionType = _competitionType;
		objective = _objective;
		// Only a true value changes the completed overlay here; a false value leaves whatever an
		// earlier setLock or setComplete set.
		if (_completed)
		{
			setComplete();
		}
		Refresh();
	}

	/// <summary>
	/// One row per gate, in order along the route, with its distance from the start.
	/// </summary>
	public void PrepareGatesData()
	{
		foreach (StageDetailController row in gateRows)
		{
			Destroy(row.gameObject);
		}
		gateRows.Clear();
		if (currentEtapeData == null || currentEtapeData.StaticData.EtapeGatesStaticData == null || gateRowPrefab == null)
		{
			return;
		}
		// The list is copied before sorting, so the stage's static data keeps its own order.
		List<EtapeGateStaticData> gates = new List<EtapeGateStaticData>(currentEtapeData.StaticData.EtapeGatesStaticData);
		gates.Sort((a, b) => a.TilePosition.CompareTo(b.TilePosition));
		// Distances are scaled by the last gate's tile, taken as at least 1 so the division never
		// divides by zero. For example, DistanceKM 150 with gates at tiles 20 and 200 gives 15.0
		// km and 150.0 km, so a last gate at tile 1 or beyond sits at the full stage distance.
		float lastTile = gates.Count > 0 ? Mathf.Max(1, gates[gates.Count - 1].TilePosition) : 1f;
		for (int i = 0; i < gates.Count; i++)
		{
			float km = currentEtapeData.StaticData.DistanceKM * gates[i].TilePosition / lastTile;
			StageDetailController row = Instantiate(gateRowPrefab, gateRowsParent, false);
			// Slope percentage and climb length are filled only for mountain gates; other gates
			// get empty strings in those columns.
			row.Build(i, gates[i].Name, km.ToString("0.0") + " km", gates[i].IsMountainGate() ? gates[i].SummitPercentage.ToString("0.0") + "%" : string.Empty,
				gates[i].IsMountainGate() ? gates[i].SummitLength.ToString("0.0") + " km" : string.Empty, gates[i].Type, competitionType);
			gateRows.Add(row);
		}
	}

	public void Refresh()
	{
		// Before any stage is built, the labels keep their previous text.
		if (currentEtapeData == null)
		{
			return;
		}
		EtapeStaticData staticData = currentEtapeData.StaticData;
		if (stageNumberLabel != null)
		{
			stageNumberLabel.text = staticData.EtapeNumber.ToString();
		}
		if (stageNameLabel != null)
		{
			stageNameLabel.text = staticData.Name;
		}
		if (routeLabel != null)
		{
			routeLabel.text = staticData.StartCity + " - " + staticData.EndCity;
		}
		if (distanceLabel != null)
		{
			// Distance is rounded to whole kilometres here, while the gate rows show one decimal.
			distanceLabel.text = staticData.DistanceKM.ToString("0") + " km";
		}
	}

	public void ShowTutorialGlow(bool show)
	{
		if (tutorialGlow != null)
		{
			tutorialGlow.SetActive(show);
		}
	}
}
