using System;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;

namespace TdF.ResourcesManagement.Loading
{
	/// <summary>
	/// Runs its file downloaders one after another and reports success once the last is done; the
	/// first failure stops the group. OnDownloadingStart fires when any of them begins a download.
	/// </summary>
	public class PlayliveFileGroupDownloader : MonoBehaviour
	{
		[SerializeField] protected List<PlayliveFileDownloader> downloaders = new List<PlayliveFileDownloader>();

		public Action<PlayliveFileGroupDownloader> OnDownloadingStart;

		private int current = 0;
		private Action onSuccess;
		private Action<Exception> onFail;

		/// <summary>
		/// Null callbacks keep the ones given by the previous start.
		/// </summary>
		public void StartDownloaders(Action _onSuccess, Action<Exception> _onFail)
		{
			if (_onSuccess != null || _onFail != null)
			{
				onSuccess = _onSuccess;
				onFail = _onFail;
			}
			current = 0;
			StartCurrent();
		}

		public void StopDownloaders()
		{
			foreach (PlayliveFileDownloader downloader in downloaders)
			{
				if (downloader != null)
				{
					downloader.Abort();
				}
			}
		}

		private void StartCurrent()
		{
			if (current >= downloaders.Count)
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
				return;
			}
			downloaders[current].RunDownloadingProcess(() =>
			{
				current++;
				StartCurrent();
			}, (ex) =>
			{
				if (onFail != null)
				{
					onFail(ex);
				}
			}, (downloader) =>
			{
				if (OnDownloadingStart != null)
				{
					OnDownloadingStart(this);
				}
			});
		}
	}
}
