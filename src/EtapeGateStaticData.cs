/*
 * Describes one gate on a stage route: its type, name, summit measures, tile position, finish flag
 * and a back-reference to the stage. Two predicates classify the gate by its Type only.
 */
using System;

public class EtapeGateStaticData
{
	public EtapeGateType Type;
	public string Name;
	public float SummitLength;
	public float SummitPercentage;
	public int _tilePosition;
	public bool IsFinishLine;
	public EtapeStaticData EtapeStaticDataReference;

	public int TilePosition
	{
		get
		{
			return this._tilePosition;
		}
		set
		{
			this._tilePosition = value;
		}
	}

	/// <summary>
	/// Returns true for intermediate sprint and finish line types. It reads Type only, not the
	/// separate IsFinishLine field.
	/// </summary>
	public bool IsSprintGate()
	{
		bool result;
		switch (this.Type)
		{
			case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
			case EtapeGateType.GATE_TYPE_FINISH_LINE:
				result = true;
				return result;
		}
		result = false;
		return result;
	}

	/// <summary>
	/// Returns true for the five mountain categories, HC and 1 to 4. No type satisfies both
	/// predicates, and some types satisfy neither.
	/// </summary>
	public bool IsMountainGate()
	{
		bool result;
		switch (this.Type)
		{
			case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
			case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
				result = true;
				return result;
		}
		result = false;
		return result;
	}
}
