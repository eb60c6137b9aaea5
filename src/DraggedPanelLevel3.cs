using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Adds a log of the page index after each snap.
/// </summary>
public class DraggedPanelLevel3 : DraggedPanel {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public override int Snap() {
        int id = base.Snap();
        print("SNAP - " + id);
        return id;
    }
}
