/*
 * Keeps a reference to its cyclist and offers morale hooks for setup, reset, update, stage end and
 * gate passing. All the hooks have empty bodies, and IsUsingMoraleBooster always returns false.
 */
using UnityEngine;

public class CyclistMoraleHandler
{
    private Cyclist cyclist;

    public CyclistMoraleHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
    }

    public void Setup()
    {
    }

    public void Reset()
    {
    }

    public void Update()
    {
    }

    public void StageFinished(bool isMultiplayer)
    {
    }

    public bool IsUsingMoraleBooster()
    {
        return false;
    }

    public void OnGatePassed(int rank)
    {
        if (rank == 1)
        {
        }
    }
}
