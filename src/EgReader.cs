using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Reads a downloaded AI network from its plain text: the first line holds the input flags
/// (1 used, 0 not, comma separated), each further line a layer, its neurons separated by ';' and
/// each neuron's weights by ',' with the bias last. Empty text gives null (no network).
/// </summary>
public static class EgReader
{
    public static BasicNetworkContainer LoadNeuralNetwork(string text)
    {
        string[] lines = (text ?? string.Empty).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        if (lines.Length == 0)
            return null;
        BasicNetworkContainer container = new BasicNetworkContainer { BasicNetwork = new BasicNetworkContainer.FeedForwardNetwork() };
        container.InputsList = lines[0].Split(',').Select(f => f.Trim() == "1").ToList();
        for (int i = 1; i < lines.Length; i++)
            container.BasicNetwork.Weights.Add(lines[i].Split(';').Select(n => n.Split(',').Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray()).ToArray());
        return container;
    }
}
