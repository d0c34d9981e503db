using UnityEngine;

/// <summary>
/// Also runs in the editor; a CircularTimer must be on the same object or Update throws.
/// </summary>
[ExecuteInEditMode]
public class EditMode : MonoBehaviour {

    private CircularTimer circularTimer;

    private void OnEnable()
    {
        // On enable, get the circularTimer component for this object
        circularTimer = GetComponent<CircularTimer>();
    }

    private void Update()
    {
        // Update the UI, without running the Initialize Function
        // So we can see the changes happening in realtime
        circularTimer.UpdateUI();
    }
}
