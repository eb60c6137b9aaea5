using UnityEngine;

namespace Selrolor.TdF
{
	/// <summary>
	/// Consent answers kept on the device (PlayerPrefs), one flag per GDPRDependantServices entry,
	/// plus whether the consent question was answered at all. A service never answered is declined.
	/// </summary>
	public class GDPRService : IGDPRService
	{
		private const string QUESTION_ASKED_KEY = "GDPR_QUESTION_ASKED";
		private const string SERVICE_KEY_PREFIX = "GDPR_ACCEPTED_";

		public bool IsGDPRQuestionAsked()
		{
			return PlayerPrefs.GetInt(QUESTION_ASKED_KEY, 0) == 1;
		}

		public void SetAllAccepted()
		{
			SetAll(true);
		}

		public void SetAllDeclined()
		{
			SetAll(false);
		}

		/// <summary>
		/// The dependent services read their flag when they are used, so this only records the
		/// final choice.
		/// </summary>
		public void InitAfterFlagsSet()
		{
			PlayerPrefs.Save();
			foreach (GDPRDependantServices service in System.Enum.GetValues(typeof(GDPRDependantServices)))
			{
				Debug.Log("GDPR: " + service + (IsAccepted(service) ? " accepted" : " declined"));
			}
		}

		public void SetAccepted(GDPRDependantServices service)
		{
			Set(service, true);
			PlayerPrefs.Save();
		}

		public void SetDeclined(GDPRDependantServices service)
		{
			Set(service, false);
			PlayerPrefs.Save();
		}

		public bool IsAccepted(GDPRDependantServices service)
		{
			return PlayerPrefs.GetInt(SERVICE_KEY_PREFIX + service, 0) == 1;
		}

		private void SetAll(bool accepted)
		{
			foreach (GDPRDependantServices service in System.Enum.GetValues(typeof(GDPRDependantServices)))
			{
				Set(service, accepted);
			}
			PlayerPrefs.SetInt(QUESTION_ASKED_KEY, 1);
			PlayerPrefs.Save();
		}

		private void Set(GDPRDependantServices service, bool accepted)
		{
			PlayerPrefs.SetInt(SERVICE_KEY_PREFIX + service, accepted ? 1 : 0);
		}
	}
}
