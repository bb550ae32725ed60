/*
 * Shows port errors in a text field and, on connect, passes the selected dropdown port name to the
 * Sensor on the object named sensor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {
    [SerializeField] private Text _errorMessage;
    [SerializeField] private Dropdown portname;

    public void DisplayPortError(string message)
    {
        _errorMessage.text = message;
    }

    /// <summary>
    /// A failed Initialise leaves the error message it set itself; only success clears it.
    /// </summary>
    public void connect()
    {
        // Serial port intilisation
        if(GameObject.Find("sensor").GetComponent<Sensor>().Initialise(portname.options[portname.value].text))
            DisplayPortError("");
    }
}
