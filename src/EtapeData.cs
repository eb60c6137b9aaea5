/*
 * Pairs a stage's static data with runtime state for each gate. The constructor builds one
 * EtapeGateData for each static gate. Reset clears every gate's times, ranking and no-more-points
 * flag, but keeps the gate objects and their static data.
 */
using UnityEngine;

public class EtapeData
{
    public EtapeStaticData StaticData;

    public EtapeGateData[] EtapeGatesData;

    public EtapeData(EtapeStaticData etapeData)
    {
        this.StaticData = etapeData;

        // Leaves EtapeGatesData null when the static data has no gates.
        InitIfNeeded();
    }
    public void Reset()
    {
        // The null guard covers a stage whose static data has no gates.
        if (this.EtapeGatesData == null)
            return;
        for (int i = 0; i < this.EtapeGatesData.Length; i++)
        {
            EtapeGateData gateData = this.EtapeGatesData[i];
            gateData.CyclistsTime.Clear();
            gateData.Ranking.Clear();
            gateData.FlagNoMorePoints = false;
        }
    }

    void InitIfNeeded()
    {
        // The array is built only when none exists yet, so a repeated call keeps the existing gate
        // state.
        if(this.EtapeGatesData == null || this.EtapeGatesData.Length <= 0)
        {
            if(this.StaticData.EtapeGatesStaticData.Length > 0)
            {
                this.EtapeGatesData = new EtapeGateData[this.StaticData.EtapeGatesStaticData.Length];
                for(int i = 0; i < this.StaticData.EtapeGatesStaticData.Length; i++)
                {
                    this.EtapeGatesData[i] = new EtapeGateData(this.StaticData.EtapeGatesStaticData[i]);
                }
            }
        }
    }
}
