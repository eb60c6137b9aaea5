/*
 * After the downloads finish, reads each file as an ASCII string and builds a neural network from
 * it with EgReader. Each network is stored under its file's label in DownloadedEncogData.
 * NeuralNetworksLoaded is set to true before the base post-download step runs.
 */
using FenvaLin.ResourcesManagement.Handlers;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class PlayliveEncogDownloader : PlayliveFileDownloader
    {
        protected override void PostDownloading() {
            foreach (var fileHandler in fileHandlers) {
                string encog = string.Empty;

                // In-memory content is used first; otherwise the locally cached bytes are used.
                // With neither, an empty string is passed to the reader.
                if (fileHandler.HasContent) {
                    encog = System.Text.Encoding.ASCII.GetString(fileHandler.Content);
                } else {
                    var encogData = fileHandler.LocalContent;
                    if (encogData != null) {
                        encog = System.Text.Encoding.ASCII.GetString(encogData);
                    }
                }

                var nn = EgReader.LoadNeuralNetwork(encog);
                ReadNeuralNetwork(fileHandler.Label, nn);
            }

            DownloadedEncogData.NeuralNetworksLoaded = true;
            base.PostDownloading();
        }

        /// <summary>
        /// Overridable step that decides where each parsed network goes; by default it is saved
        /// under its label.
        /// </summary>
        protected virtual void ReadNeuralNetwork(string label, BasicNetworkContainer nn) {
            DownloadedEncogData.SaveNeuralNetwork(label, nn);
        }
    }
}
