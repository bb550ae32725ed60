using UnityEngine;
using System;
using System.Threading;
using UnityEngine.UI;

/// <summary>
/// Shows the sensor's orientation on this object. A serial thread writes the shared angle or
/// quaternion under a lock, and Update copies it under a read lock before applying it on the main
/// thread.
/// </summary>
public class Chip : MonoBehaviour {

    public Dropdown dropdown;
    private string _mode;

    private ReaderWriterLockSlim _rw = new ReaderWriterLockSlim();     // create reader-writer lock
    private float[] _anglesShared = new float[3];
    private float[] _anglesLocal = new float[3];

    private Quaternion _qShared = Quaternion.identity;
    private Quaternion _qLocal = Quaternion.identity;
    private Quaternion _iniQ = Quaternion.identity;

    private bool _iniRead = true;

    /// <summary>
    /// Must be called when the dropdown changes; any mode other than "Angle" is treated as
    /// quaternion mode.
    /// </summary>
    public void ChangeMode()
    {
        _mode = dropdown.options[dropdown.value].text;
        Debug.Log("Chip: mode " + _mode);
    }

    // Use this for initialization
    void Start () 
    {
        ChangeMode();
    }

    // Update is called once per frame
    void Update () 
    {
        if (String.Equals(_mode, "Angle"))
        {
            try
            {
                // If the lock is not taken within 5 ms, the frame keeps the previous local copy.
                if (_rw.TryEnterReadLock(5))
                {
                    Array.Copy(_anglesShared, _anglesLocal, 3);
                    _rw.ExitReadLock();
                }
            }
            catch(NullReferenceException e)
            {
                Debug.Log(e.Message);
            }
            catch (ArgumentException e)
            {
                Debug.Log(e.Message);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            // Angles are negated and applied yaw about up, then roll about right, then pitch about
            // forward, to map the sensor's frame into Unity's.
            transform.rotation = Quaternion.AngleAxis(-_anglesLocal[2], Vector3.up) * Quaternion.AngleAxis(-_anglesLocal[0], Vector3.right) * Quaternion.AngleAxis(-_anglesLocal[1], Vector3.forward);
        }
        else
        {
            try
            {
                if (_rw.TryEnterReadLock(5))
                {
                    _qLocal = _qShared;
                    _rw.ExitReadLock();
                }
            }
            catch(NullReferenceException e)
            {
                Debug.Log(e.Message);
            }
            catch(ArgumentException e)
            {
                Debug.Log(e.Message);
            }
            catch(Exception e)
            {
                Debug.Log(e.Message);
            }

            // _iniQ is the conjugate of the first reading, so the first orientation shows as
            // identity and later ones are relative to it.
            transform.rotation = _iniQ * _qLocal;
        }
        
    }

    /// <summary>
    /// Called from the serial thread; only the first three elements of angles are copied.
    /// </summary>
    public void UpdateSharedAngles(float[] angles)
    {
        if (!_rw.TryEnterWriteLock(5)) return;     // enter write-lock, or drop this packet
        Array.Copy(angles, _anglesShared, 3);
        _rw.ExitWriteLock();           // exit write-lock
    }

    public void UpdateQuaternion(Quaternion q)
    {
        if (!_rw.TryEnterWriteLock(5)) return;     // enter write-lock, or drop this packet
        _qShared = ConvertToUnity(q);

        // Only the first quaternion after start is captured as the reference pose, under the same
        // lock, so that a frame that sees it sees its reference too.
        if(_iniRead)
        {
            _iniRead = false;
            // For a unit quaternion the conjugate is its inverse; e.g. (0, 0.7071, 0, 0.7071)
            // becomes (0, -0.7071, 0, 0.7071).
            _iniQ = new Quaternion(-_qShared.x, -_qShared.y, -_qShared.z, _qShared.w);
        }
        _rw.ExitWriteLock();           // exit write-lock
        
    }

    /*
     * convert right-hand-side quaternion to left-hand-side in Unity
     */
    private Quaternion ConvertToUnity(Quaternion input)
    {
        // Swizzles and negates axes: Unity x = sensor y, y = -z, z = -x, with w unchanged.
        return new Quaternion(input.y, -input.z, -input.x, input.w);
    }

}
