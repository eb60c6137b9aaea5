/// <summary>
/// An AI objective a team can ride for (final sprint, escape, sprint points or mountain points),
/// how often teams pick it (Probability, a weight) and the neural network that chooses its
/// executor's actions. Rows of the AI objectives table.
/// </summary>
public class CyclistAIObjectiveStaticData
{
    public int Id;
    public CyclistAIObjectiveType Type;
    public int Probability = 1;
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
    /// The table's name for Type.
    /// </summary>
    public CyclistAIObjectiveType ObjectiveType
    {
        get { return Type; }
        set { Type = value; }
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
