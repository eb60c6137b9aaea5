using TdF.ResourcesManagement;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Downloader of the static-data spreadsheets: once its files are in, each one (JSON rows) is
    /// kept in DownloadedSpreadsheetData under its label, and the spreadsheets count as loaded.
    /// </summary>
    public class PlayliveSpreadsheetDownloader : PlayliveFileDownloader
    {
        protected override void PostDownloading()
        {
            foreach (var fileHandler in fileHandlers)
            {
                // Fresh content first, else the copy the FileManager kept from an earlier start.
                byte[] content = fileHandler.HasContent ? fileHandler.Content : fileHandler.LocalContent;
                if (content != null)
                {
                    DownloadedSpreadsheetData.SaveSpreadsheet(fileHandler.Label, PlayLiveFilesDecoder.ContentToText(content));
                }
            }

            DownloadedSpreadsheetData.SpreadsheetsLoaded = true;
            base.PostDownloading();
        }
    }
}
