using UnityEngine;
using System;
using System.Threading;
using System.IO.Ports;
using UnityEngine.UI;

/// <summary>
/// Owns the serial port and a background read thread that parses packets and pushes them to _chip.
/// </summary>
public class Sensor : MonoBehaviour {
    public Chip _chip;
    public Dropdown dropdown;

    // The serial port settings
    private const int _baudRate = 115200;
    private const int _readTimeOut = 100;

    private byte[] _buffer;
    private SerialPort _serialPort;           // Serial port object registered in OS
    private bool _programActive = true;
    private string _portFullName;
    private int _bufferSize;
    private Thread _thread;

    private string _mode;

    /// <summary>
    /// Each buffer is sized to hold at least one full packet (14 or 18 bytes) wherever it starts in
    /// the stream: 27 for angles and 38 for quaternions.
    /// </summary>
    public void ChangeMode()
    {
        _mode = dropdown.options[dropdown.value].text;
        Debug.Log("Sensor: mode " + _mode);

        if (String.Equals(_mode, "Angle"))
        {
            _bufferSize = 27;
            _buffer = new byte[_bufferSize];
        }
        else
        {
            // The read thread keeps the buffer it started a read with and takes this one at the next.
            _bufferSize = 38;
            _buffer = new byte[_bufferSize];
        }
    }

    void Start()
    {
        ChangeMode();
    }

    // thread main function
    void ProcessData()
    {
        Debug.Log("Serial started");
        while (_programActive)
        {
            try
            {
                // Discarding stale input means each parse uses fresh data rather than a backlog.
                _serialPort.DiscardInBuffer();
                byte[] buffer = _buffer;
                int bytesRead = 0;
                // Read can return fewer bytes than asked, so the loop continues until the buffer
                // is full; a timeout throws and restarts the outer loop.
                do
                {
                    bytesRead += _serialPort.Read(buffer, bytesRead, (buffer.Length - bytesRead));
                } while (bytesRead != buffer.Length);

                if (bytesRead == buffer.Length)
                {
                    if (String.Equals(_mode, "Angle"))
                    {
                        float[] angles = Utility.ParseAngle(buffer);

                        if (angles != null)
                            _chip.UpdateSharedAngles(angles);
                    }
                    else
                    {
                        Quaternion q = Utility.ParseQuaternion(buffer);

                        // ParseQuaternion signals "no packet found" with infinite components.
                        if (q.w != Mathf.Infinity)
                            _chip.UpdateQuaternion(q);
                    }
                    
                    
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.GetType() + "; " + e.Message);
            }
        }
        Debug.Log("Serial stopped");
    }

    /// <summary>
    /// Returns true only when the port opened and the read thread started; errors are reported
    /// through GameManager.
    /// </summary>
    public bool Initialise(string portname)
    {
        if (portname == string.Empty)
        {
            GameObject
                .Find("GameManager")
                .GetComponent<GameManager>()
                .DisplayPortError("Please enter the port name.");
            return false;
        }

        // A second connect first ends the previous read thread and closes its port
        if (_thread != null)
        {
            OnDisable();
            _thread.Join();
            _programActive = true;
        }

        // Initialize the buffer for storing received data
        _buffer = new byte[_bufferSize];

        // Port full name is required for OSX
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            _portFullName = @"\\.\" + portname;
        else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            _portFullName = portname;

        // Open the port and set the reading thread
        try
        {
            _serialPort = new SerialPort(_portFullName, _baudRate); // Choose the port name and the baud rate settings
            _serialPort.ReadTimeout = _readTimeOut; // Set the read timeout
            _serialPort.Open(); // Open the port for communication

            // A new thread starts on every successful call, after the previous one has ended.
            _thread = new Thread(ProcessData);
            _thread.Start();

            return true;
        }
        catch (System.IO.IOException e)
        {
            Debug.Log(e.Message);
            GameObject
                .Find("GameManager")
                .GetComponent<GameManager>()
                .DisplayPortError("The port \"" + portname + "\" doesn't exist.");
        }
        catch (Exception e)
        {
            Debug.Log(e.GetType() + "; " + e.Message);
            GameObject
                .Find("GameManager")
                .GetComponent<GameManager>()
                .DisplayPortError(e.Message);
        }

        return false;
    }

    public void OnDisable()
    {
        // The read loop checks this flag once per iteration; closing the port makes a pending Read
        // throw, which ends the loop.
        _programActive = false;                 // Indicates if the program is running or shutting down [IMPORTANT!!! When the program is shuting down
                                                // this variable is set to false in order to stop the thread]
        if (_serialPort != null && _serialPort.IsOpen) _serialPort.Close();
    }
}
