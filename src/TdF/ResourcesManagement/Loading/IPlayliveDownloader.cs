/*
 * Download status (progress, total size and files to load) plus a way to abort.
 */
using System.Collections.Generic;

namespace TdF.ResourcesManagement.Loading
{
	public interface IPlayliveDownloader
	{
		float DownloadProgress { get; }
		long DownloadSize { get; }
		List<string> FilesToLoad { get; }
		void Abort();
	}
}
