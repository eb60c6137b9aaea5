using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Reads a neural network saved in the Encog text format (.eg): the [BASIC:NETWORK] section gives
/// the layers output first (layerCounts with their bias neuron, layerFeedCounts without it,
/// weightIndex where each layer's weights start in weights) and [BASIC:ACTIVATION] one activation
/// class per layer. Every input of the network is taken as used.
/// </summary>
public static class EgReader
{
    public static BasicNetworkContainer LoadNeuralNetwork(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        Dictionary<string, string> values = new Dictionary<string, string>();
        List<string> activations = new List<string>();
        string section = string.Empty;
        foreach (string rawLine in text.Split('\n'))
        {
            string line = rawLine.Trim();
            if (line.StartsWith("["))
            {
                section = line;
                continue;
            }
            if (section == "[BASIC:NETWORK]")
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            else if (section == "[BASIC:ACTIVATION]" && line.Length > 0)
            {
                string name = line.Trim('"').ToLowerInvariant();
                activations.Add(name.Contains("tanh") ? "tanh" : name.Contains("linear") ? "linear" : "sigmoid");
            }
        }
        if (!values.ContainsKey("layerCounts") || !values.ContainsKey("layerFeedCounts") || !values.ContainsKey("weights"))
            return null;

        int[] counts = Ints(values["layerCounts"]);
        int[] feedCounts = Ints(values["layerFeedCounts"]);
        double[] weights = Doubles(values["weights"]);
        int[] weightIndex = values.ContainsKey("weightIndex") ? Ints(values["weightIndex"]) : null;

        BasicNetworkContainer container = new BasicNetworkContainer();
        container.BasicNetwork = new BasicNetworkContainer.FeedForwardNetwork();
        // Layer i (output first) is fed by layer i + 1: each of its neurons has one weight per
        // neuron of that layer, its bias neuron last.
        int index = 0;
        for (int i = counts.Length - 2; i >= 0; i--)
        {
            index = weightIndex != null && i < weightIndex.Length ? weightIndex[i] : index;
            double[][] layer = new double[feedCounts[i]][];
            for (int n = 0; n < feedCounts[i]; n++)
            {
                layer[n] = new double[counts[i + 1]];
                for (int w = 0; w < counts[i + 1] && index < weights.Length; w++)
                    layer[n][w] = weights[index++];
            }
            container.BasicNetwork.Weights.Add(layer);
            container.BasicNetwork.Activations.Add(i < activations.Count ? activations[i] : "sigmoid");
        }
        for (int i = 0; i < feedCounts[feedCounts.Length - 1]; i++)
            container.InputsList.Add(true);
        return container;
    }

    static int[] Ints(string csv)
    {
        return Array.ConvertAll(csv.Split(','), v => int.Parse(v.Trim(), CultureInfo.InvariantCulture));
    }

    static double[] Doubles(string csv)
    {
        return Array.ConvertAll(csv.Split(','), v => double.Parse(v.Trim(), CultureInfo.InvariantCulture));
    }
}
