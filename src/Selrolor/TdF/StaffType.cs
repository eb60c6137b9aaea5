/*
 * Staff roles, with NONE as the default zero value.
 */
namespace Selrolor.TdF {
	public enum StaffType {
		NONE,
		MANAGER,
		MECHANIC,
		DOCTOR,
		COACH
	}
}
