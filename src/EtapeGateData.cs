/*
 * Holds one gate's static data plus mutable race state, its ranking and cyclist times. IsValid
 * reports the gate as valid until FlagNoMorePoints is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class EtapeGateData
{
    public EtapeGateStaticData StaticData;

    public bool FlagNoMorePoints = false;

    public List<int> Ranking = new List<int>();
    public List<float> CyclistsTime = new List<float>();

    int competitionRawTypeCache = -1;

    #region EtapeGate

    public EtapeGateData(EtapeGateStaticData data)
    {
        this.StaticData = data;
    }

    public bool IsValid()
    {
        return !FlagNoMorePoints;
    }

    #endregion

}
