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
    /// Fully connected layers, from the input side; each layer has its activation (sigmoid unless
    /// given: "tanh", "linear").
    /// </summary>
    public class FeedForwardNetwork
    {
        /// <summary>
        /// Weights[layer][neuron][input]; a neuron's extra last weight is its bias.
        /// </summary>
        public List<double[][]> Weights = new List<double[][]>();
        public List<string> Activations = new List<string>();

        public void Compute(double[] inputs, double[] outputs)
        {
            double[] values = inputs;
            for (int l = 0; l < Weights.Count; l++)
            {
                double[][] layer = Weights[l];
                string activation = l < Activations.Count ? Activations[l] : "sigmoid";
                double[] next = new double[layer.Length];
                for (int n = 0; n < layer.Length; n++)
                {
                    double[] w = layer[n];
                    double sum = w.Length > values.Length ? w[values.Length] : 0d;
                    for (int i = 0; i < values.Length && i < w.Length; i++)
                        sum += w[i] * values[i];
                    next[n] = activation == "linear" ? sum : activation == "tanh" ? Math.Tanh(sum) : 1d / (1d + Math.Exp(-sum));
                }
                values = next;
            }
            for (int i = 0; i < outputs.Length; i++)
                outputs[i] = i < values.Length ? values[i] : 0d;
        }
    }
}
