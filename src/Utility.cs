using UnityEngine;
using System;

public class Utility : MonoBehaviour {

    private const int ANGLE_LABEL = 83;
    private const int ANGLE_END_LABEL = 84;
    private const int QUATERNION_LABEL = 85;
    private const int QUATERNION_END_LABEL = 86;
    private const int ANGLE_PACKET_LEN = 14;
    private const int QUATERNION_PACKET_LEN = 18;

    /* 
     * find the head of a package
     * startLabel: start label sent by IMU
     * endLabel: end label sent by IMU
     * len: is the packet length
     */
    private static int FindPackageHeadIndex(byte[] rawData, int startLabel, int endLabel, int len)
    {
        // The condition i + len - 1 < Length keeps the end-label index inside the array.
        for (int i = 0; i < rawData.Length && i + len - 1 < rawData.Length; i++)
        {
            //find the start label and end label
            if ((rawData[i] == startLabel) && (rawData[i + len - 1] == endLabel))
            {
                return i;
            }
        }

        return -1;
    }

    /*
     * return a float array containing 3 elements
     * return EulerAngles angles {roll, pitch, yaw}
     * return null if no package with corresponding header found
     */
    public static float[] ParseAngle(byte[] rawData)
    {
        int index = FindPackageHeadIndex(rawData, ANGLE_LABEL, ANGLE_END_LABEL, ANGLE_PACKET_LEN);

        
        // At least 13 bytes from index are needed to cover the three floats.
        if (index != -1 && (rawData.Length - index) >= 13)
        {
            float[] angles = new float[3];
            angles[0] = BitConverter.ToSingle(rawData, index + 1);  //roll
            angles[1] = BitConverter.ToSingle(rawData, index + 5);  //pitch
            angles[2] = BitConverter.ToSingle(rawData, index + 9);  //yaw

            return angles;
        }

        return null;
    }

    

    /*
     * return a Quaternion representing the orientation
     * return the quaternion with components float.PositiveInfinity by default
     */
    public static Quaternion ParseQuaternion(byte[] rawData)
    {
        int index = FindPackageHeadIndex(rawData, QUATERNION_LABEL, QUATERNION_END_LABEL, QUATERNION_PACKET_LEN);

        if (index != -1 && (rawData.Length - index) >= 17)
        {
            float w = BitConverter.ToSingle(rawData, index + 1);
            float x = BitConverter.ToSingle(rawData, index + 5);
            float y = BitConverter.ToSingle(rawData, index + 9);
            float z = BitConverter.ToSingle(rawData, index + 13);

            return new Quaternion(x, y, z, w);
        }

        return new Quaternion(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
    }

    
}
