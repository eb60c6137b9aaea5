using UnityEngine;

/// <summary>
/// A gate placed on the road (intermediate sprint, climb summit, restock zone or finish line): its
/// runtime data with the ranking of riders who crossed it, and its place in the scene.
/// </summary>
public class Gate
{
    public EtapeGateData Data;
    public Vector2 Position;
    public GameObject GameObject;

    public Gate(EtapeGateData data, Vector2 position, GameObject gameObject)
    {
        Data = data;
        Position = position;
        GameObject = gameObject;
    }

    public Vector2 GetPosition()
    {
        return Position;
    }

    public bool IsFinishingLine()
    {
        return Data != null && Data.StaticData != null && (Data.StaticData.IsFinishLine || Data.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE);
    }
}
