using System;
using System.Collections.Generic;

/// <summary>
/// A downloaded AI network: which of the strategy inputs it reads (InputsList, in input order) and
/// the feed-forward network itself.
/// </summary>
public class BasicNetworkContainer
{
    public List<bool> InputsList = new List<bool>();
    public FeedForwardNetwork BasicNetwork;

    /// <summary>
    /// Fully connected layers with a bias per neuron and a sigmoid activation.
    /// </summary>
    public class FeedForwardNetwork
    {
        /// <summary>
        /// Weights[layer][neuron][input]; the last input weight of each neuron is its bias.
        /// </summary>
        public List<double[][]> Weights = new List<double[][]>();

        public void Compute(double[] inputs, double[] outputs)
        {
            double[] values = inputs;
            foreach (double[][] layer in Weights)
            {
                double[] next = new double[layer.Length];
                for (int n = 0; n < layer.Length; n++)
                {
                    double[] w = layer[n];
                    double sum = w.Length > values.Length ? w[values.Length] : 0d;
                    for (int i = 0; i < values.Length && i < w.Length; i++)
                        sum += w[i] * values[i];
                    next[n] = 1d / (1d + Math.Exp(-sum));
                }
                values = next;
            }
            for (int i = 0; i < outputs.Length; i++)
                outputs[i] = i < values.Length ? values[i] : 0d;
        }
    }
}
