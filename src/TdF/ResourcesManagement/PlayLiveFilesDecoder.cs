using System.Text;

namespace TdF.ResourcesManagement
{
	/// <summary>
	/// Turns a downloaded or bundled file's bytes into its text. Files here are plain UTF-8.
	/// </summary>
	public static class PlayLiveFilesDecoder
	{
		public static string ContentToText(byte[] content)
		{
			if (content == null)
			{
				return null;
			}
			string text = Encoding.UTF8.GetString(content);
			return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
		}
	}
}
