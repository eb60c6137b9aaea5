using UnityEngine;

/// <summary>
/// The bike tab of team management: the list of the riders' bikes to upgrade.
/// </summary>
public class BikeScreen : MonoBehaviour
{
    public BikeUpgradesManagementController bikeUpgradesManagementController;

    private bool built;

    public void Build()
    {
        if (built)
        {
            return;
        }
        built = true;
        Refresh();
    }

    public void Refresh()
    {
        if (bikeUpgradesManagementController != null)
        {
            bikeUpgradesManagementController.Refresh();
        }
    }
}
