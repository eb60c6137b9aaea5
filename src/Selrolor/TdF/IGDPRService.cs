/*
 * Records consent per listed service or for all services at once, and answers whether the question
 * was asked.
 */
namespace Selrolor.TdF {
	public interface IGDPRService
	{
		bool IsGDPRQuestionAsked();
		void SetAllAccepted();
		void SetAllDeclined();
		void InitAfterFlagsSet();
		void SetAccepted(GDPRDependantServices service);
		void SetDeclined(GDPRDependantServices service);
		bool IsAccepted(GDPRDependantServices service);
	}
}
