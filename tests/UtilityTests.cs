/*
 * Builds packets with Imu.Packet and parses them with Utility. A packet is one start label,
 * four-byte floats and one end label: 14 bytes for angles, 18 for a quaternion.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void PacketsBehindOtherBytesGiveTheirValuesInOrder()
    {
        // The leading 1, 83, 84 is a start label followed by no values, and 7 is a trailing byte.
        byte[] angle = new byte[] { 1, 83, 84 }.Concat(Imu.Packet(83, 84, 10, -20.5f, 30)).Append((byte)7).ToArray();
        Assert.Equal(new[] { 10, -20.5f, 30 }, Utility.ParseAngle(angle));

        Quaternion q = Utility.ParseQuaternion(new byte[] { 85, 0 }.Concat(Imu.Packet(85, 86, 0.5f, 1, 2, 3)).ToArray());
        // The wire order is w, x, y, z, so 0.5 ends up in w.
        Assert.Equal(new[] { 1, 2, 3, 0.5f }, new[] { q.x, q.y, q.z, q.w });
    }

    [Fact]
    public void NoPacketFoundGivesNullOrTheInfiniteQuaternion()
    {
        Assert.Null(Utility.ParseAngle(Imu.Packet(83, 86, 1, 2, 3)));
        // Take(13) drops the end label.
        Assert.Null(Utility.ParseAngle(Imu.Packet(83, 84, 1, 2, 3).Take(13).ToArray()));
        Assert.Equal(Mathf.Infinity, Utility.ParseQuaternion(Imu.Packet(85, 84, 1, 2, 3, 4)).w);
        // Skip(1) drops the start label.
        Assert.Equal(Mathf.Infinity, Utility.ParseQuaternion(Imu.Packet(85, 86, 1, 2, 3, 4).Skip(1).ToArray()).w);
    }
}
