/*
 * Modal that tracks a list of downloaders and polls their combined progress every frame to drive a
 * slider and a "[done/total unit]" label. When progress reaches 1 it clears the list and, if
 * CloseAfterDownload is set, closes itself. SetDownloader makes a single downloader the tracked
 * one. DownloadAllAssets instead adds a bundle-downloader component and reacts only to that
 * component's callbacks. A user close aborts every tracked downloader and returns to the previous
 * screen, unless a mandatory tutorial is running.
 */
using System.Collections.Generic;
using System.Linq;
using TdF.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TdF.ResourcesManagement.Loading;

public class DownloadAssetsModalController : AbstractModalController
{
    /// <summary>
    /// Overwritten as the out parameter each time TotalSize is read, so the unit printed in Update
    /// matches the size computed in the same frame.
    /// </summary>
    protected string sizeUnit = "MB";
    public Slider ProgressSlider;
    public TextMeshProUGUI DownloadSizeLabel;

    public GameObject DownloadAllAssetsPanel;
    public GameObject DownloadAllAssetsButton;

    protected List<IPlayliveDownloader> downloaders;
    public bool CloseAfterDownload = true;

    /// <summary>
    /// Plain average of each downloader's progress, not weighted by size: one downloader at 1.0 and
    /// one at 0.0 give 0.5, whatever their sizes.
    /// </summary>
    protected float DownloadProgress
    {
        get
        {
            if (downloaders == null || downloaders.Count == 0)
            {
                return 0.0f;
            }
            return downloaders.Sum(dl => dl.DownloadProgress) / downloaders.Count;
        }
    }

    protected float TotalSize
    {
        get
        {
            // Summed size, scaled by FormatFileSize into the unit it writes to sizeUnit, or 0 when
            // nothing is tracked; Update treats 0 as nothing to show.
            return downloaders != null && downloaders.Count > 0
                ? Helpers.FormatFileSize(downloaders.Sum(dl => dl.DownloadSize), out sizeUnit) : 0;
        }
    }

    void Awake()
    {
        LocalizationManager.Instance.LoadLocalLanguages();
        downloaders = new List<IPlayliveDownloader>();
    }

    public override void Open(Object param = null)
    {
        buttonClose.gameObject.SetActive(true);
        if (!opened)
        {
            base.Open(param);
            DownloadSizeLabel.text = string.Empty;
            ProgressSlider.value = 0;

            CloseDownloadAllAssetsPanel();
        }
    }

    void Update()
    {
        // The slider ends up equal to DownloadProgress; for example, 0.25 of 40 MB shows
        // "[10.00/40MB]". Once progress hits 1, DownloadFinished empties the list, so TotalSize is
        // 0 on the next frame and completion fires only once.
        float totalSize = TotalSize;
        if (totalSize > 0)
        {
            float downloaded = DownloadProgress * totalSize;
            ProgressSlider.value = downloaded / totalSize;
            DownloadSizeLabel.text = string.Format("[{0:F2}/{1}{2}]", downloaded, totalSize, sizeUnit);
            if (ProgressSlider.value >= 1.0f)
            {
                DownloadFinished();
            }
        }
    }

    /// <summary>
    /// Calls base.Close rather than this class's Close, so finishing does not abort anything, play
    /// the cancel sound or navigate back.
    /// </summary>
    private void DownloadFinished()
    {
        downloaders.Clear();
        if (CloseAfterDownload)
        {
            base.Close();
        }
    }

    public void SetDownloader(IPlayliveDownloader _downloader)
    {
        // Because the list is cleared first, it holds only _downloader once this method returns.
        downloaders.Clear();
        if(!downloaders.Contains(_downloader))
        {
            foreach (var it in downloaders)
            {
                if(it != null)
                {
                    foreach(var str in it.FilesToLoad)
                    {
                        if(_downloader.FilesToLoad.Contains(str))
                            _downloader.FilesToLoad.Remove(str);
                    }
                }
            }
            downloaders.Add(_downloader);
        }
        else
        {
            Debug.LogError("DownloadAssetModalController - wanted to add downloader that is already on the list: " + (_downloader != null ? _downloader.ToString() : "NULL"));
        }
    }

    public override void Close(Object param = null)
    {
        // During a mandatory tutorial the close request is ignored: the modal stays open and its
        // downloads keep running.
        if (!TutorialController.IsMandatoryTutorialInProgress())
        {
            SoundManager.Instance.PlaySound("CANCEL");

            Abort();
            base.Close(param);
            ScreenManager.PrevScreen();
        }
    }

    /// <summary>
    /// Every downloader is aborted before the list is emptied, after which Update stops drawing
    /// progress.
    /// </summary>
    protected void Abort()
    {
        foreach (var downloader in downloaders)
        {
            downloader.Abort();
        }
        downloaders.Clear();
    }

    /// <summary>
    /// Confirming does not start a download; it only reveals the download-all panel.
    /// </summary>
    public override void onConfirm()
    {
        DownloadAllAssetsPanel.SetActive(true);
    }

    public void CloseDownloadAllAssetsPanel()
    {
        DownloadAllAssetsPanel.SetActive(false);
    }

    public void DownloadAllAssets()
    {
        CloseDownloadAllAssetsPanel();
        // The bundle downloader is a component on this modal's GameObject and is not added to
        // downloaders here, so the progress bar in Update does not track it. It is destroyed in
        // both the success and the failure callback.
        var downloader = gameObject.AddComponent<PlayliveAllBundleDownloader>();
        if (DownloadAllAssetsButton != null)
        {
            DownloadAllAssetsButton.SetActive(false);
        }
        downloader.RunDownloadingProcess(() =>
        {
            DownloadFinished();
            Destroy(downloader);
        },
        (exc) =>
        {
            // On failure, any tracked downloaders are also aborted and the modal stays open.
            Destroy(downloader);
            Abort();
        });
    }

    public void RetryDownload()
    {
        // Every downloader is aborted, but only PlayliveFileDownloader instances are restarted;
        // the others stay in the list in their aborted state.
        foreach (var downloader in downloaders)
        {
            downloader.Abort();
            if (downloader is PlayliveFileDownloader)
                (downloader as PlayliveFileDownloader).Retry();
        }
    }

    public float GetDownloadProgress()
    {
        return DownloadProgress;
    }
}
