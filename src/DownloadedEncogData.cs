/*
 * Holds the networks received while loading, keyed by label, for later lookup. A null label is
 * never stored, and looking up a null or unknown label returns null. Saving under an existing
 * label replaces the earlier network.
 */
using System.Collections.Generic;

/// <summary>
/// The AI networks downloaded at loading, by file label.
/// </summary>
public static class DownloadedEncogData
{
    public static bool NeuralNetworksLoaded;

    static Dictionary<string, BasicNetworkContainer> networks = new Dictionary<string, BasicNetworkContainer>();

    public static void SaveNeuralNetwork(string label, BasicNetworkContainer network)
    {
        if (label != null)
            networks[label] = network;
    }

    public static BasicNetworkContainer GetNeuralNetwork(string label)
    {
        BasicNetworkContainer network;
        return label != null && networks.TryGetValue(label, out network) ? network : null;
    }
}
