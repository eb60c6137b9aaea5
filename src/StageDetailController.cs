/*
 * Fills one row of a stage's gate list. Build turns on one background by id parity (even ids grey,
 * odd ids black), sets the pin icon from the gate and competition types, and copies the
 * preformatted name, distance, length and percent strings into the labels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StageDetailController : MonoBehaviour
{
	public TextMeshProUGUI gate;

	public TextMeshProUGUI distance;

	public TextMeshProUGUI lenght;

	public TextMeshProUGUI percent;

	public GameObject bgBlack;

	public GameObject bgGrey;

	public TopologyPinController topologyPin;

	internal void Build(int id, string gateName, string gateDistanceText, string gatePercentText, string gateLengthText, EtapeGateType gateType, CompetitionType competitionType)
	{
		bgGrey.SetActive(value: false);
		bgBlack.SetActive(value: false);
		if (id % 2 == 0)
		{
			bgGrey.SetActive(value: true);
		}
		else
		{
			bgBlack.SetActive(value: true);
		}
		topologyPin.setIcon(gateType, competitionType);
		gate.text = gateName;
		distance.text = gateDistanceText;
		lenght.text = gateLengthText;
		percent.text = gatePercentText;
	}
}
