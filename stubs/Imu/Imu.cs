// Stand-in for the IMU board: a pseudo-terminal linked at a path such as /dev/cu.imu, on which it
// streams its current packet every few milliseconds, as the board does on its serial port.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

public class Imu : IDisposable
{
    private const int O_RDWR = 2;
    private const int O_NOCTTY = 0x100;

    [DllImport("libc")] private static extern int posix_openpt(int flags);
    [DllImport("libc")] private static extern int grantpt(int fd);
    [DllImport("libc")] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] private static extern int close(int fd);

    private readonly string _path;
    private readonly int _master;
    private volatile byte[] _packet = new byte[0];
    private volatile bool _running = true;

    public Imu(string path)
    {
        _path = path;
        _master = posix_openpt(O_RDWR | O_NOCTTY);
        if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            throw new IOException("No pseudo-terminal");
        File.Delete(path);
        File.CreateSymbolicLink(path, Marshal.PtrToStringAnsi(ptsname(_master)));
        // Writes block while nobody reads the port, so nothing waits for this thread.
        new Thread(Stream) { IsBackground = true }.Start();
    }

    private void Stream()
    {
        while (_running)
        {
            byte[] packet = _packet;
            write(_master, packet, packet.Length);
            Thread.Sleep(5);
        }
        close(_master);
    }

    public void SendAngles(float roll, float pitch, float yaw)
    {
        _packet = Packet(83, 84, roll, pitch, yaw);
    }

    public void SendQuaternion(float w, float x, float y, float z)
    {
        _packet = Packet(85, 86, w, x, y, z);
    }

    // start label, the values as little-endian floats, end label
    public static byte[] Packet(byte startLabel, byte endLabel, params float[] values)
    {
        return new[] { startLabel }.Concat(values.SelectMany(BitConverter.GetBytes)).Append(endLabel).ToArray();
    }

    public void Dispose()
    {
        _running = false;
        File.Delete(_path);
    }

    // dotnet run --project stubs/Imu -- /dev/cu.imu, then lines "angle R P Y" or "quaternion W X Y Z"
    public static void Main(string[] args)
    {
        using Imu imu = new Imu(args.Length > 0 ? args[0] : "/dev/cu.imu");
        Console.WriteLine("IMU board on " + imu._path);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] values = words.Skip(1).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
            if (words.Length == 4 && words[0] == "angle")
                imu.SendAngles(values[0], values[1], values[2]);
            else if (words.Length == 5 && words[0] == "quaternion")
                imu.SendQuaternion(values[0], values[1], values[2], values[3]);
            else
                Console.WriteLine("angle R P Y | quaternion W X Y Z");
        }
    }
}
