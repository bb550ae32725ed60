using System.IO.Ports;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PortNameDropDown : MonoBehaviour
{

    private string[] _ports = new string[0];
    private Dropdown _dropdown;

    // Use this for initialization
    void Start()
    {
        _dropdown = this.GetComponent<Dropdown>();
        UpdateList();
    }

    /// <summary>
    /// Only Windows and macOS fill _ports; on other platforms _ports keeps its previous value, and
    /// it is empty if never set.
    /// </summary>
    public void UpdateList()
    {
        // Port names of serial devices on the computer
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            _ports = SerialPort.GetPortNames();
        else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            _ports = Directory.GetFiles("/dev/", "cu.*");

        List<string> options = new List<string>();

        foreach (var port in _ports)
        {
            options.Add(port);
        }

        // Reversed so the last-listed port becomes the default first option.
        options.Reverse();
        _dropdown.ClearOptions();
        _dropdown.AddOptions(options);
    }

}
