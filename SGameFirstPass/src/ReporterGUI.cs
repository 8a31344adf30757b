using UnityEngine;
public class ReporterGUI : MonoBehaviour
{
    private Reporter reporter;
    /** constructor */
    public ReporterGUI()
    {
    }

    /** Awake is called when the script instance is being loaded. */
    void Awake()
    {
        reporter = gameObject.GetComponent<Reporter>();
    }

    /// <summary>
    /// Forwards every IMGUI event to the Reporter found on this GameObject in Awake.
    /// </summary>
    void OnGUI()
    {
        reporter.OnGUIDraw();
    }
}
