/// <summary>
/// An AI objective a team can ride for (final sprint, escape, sprint points or mountain points)
/// and the neural network that chooses its executor's actions.
/// </summary>
public class CyclistAIObjectiveStaticData
{
    public int ObjectiveId;
    public CyclistAIObjectiveType Type;
    /// <summary>
    /// Label under which the objective's network was downloaded; the objective type's strategy
    /// file name when empty.
    /// </summary>
    public string NeuralNetworkLabel;

    public CyclistAIObjectiveStaticData()
    {
    }

    public CyclistAIObjectiveStaticData(CyclistAIObjectiveType type)
    {
        Type = type;
    }

    /// <summary>
    /// Null until the network has been downloaded.
    /// </summary>
    public BasicNetworkContainer GetNeuralNetwork()
    {
        string label = string.IsNullOrEmpty(NeuralNetworkLabel) ? CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFileName(Type) : NeuralNetworkLabel;
        return DownloadedEncogData.GetNeuralNetwork(label);
    }
}
