/*
 * Runs the start's scene against a pseudo-terminal board from Imu and checks what it shows.
 * WithBoard gives each test a board at Board with its index chosen in the port dropdown, and
 * always unloads the scene. Tests act through Example.Handle as a user would, then either read
 * private fields of the scene's scripts through Field or run frames with RunUntil until Shows
 * finds the expected rotation on the chip.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The jobs through the start's scene and the board's stand-in; one class, so that they don't run
// in parallel.
public class SceneTests
{
    private const string Board = "/dev/cu.test-imu";

    // A board at Board and a scene with it chosen as the port; the scene is destroyed also when the
    // test fails, since its read thread would keep the test host alive.
    private static void WithBoard(Action<Imu, GameObject[]> test)
    {
        using Imu imu = new Imu(Board);
        // The board is made before the scene, so its link already exists when LoadScene sends
        // Start to the scene's objects.
        GameObject[] scene = Example.LoadScene();
        try
        {
            // If Board is not in the list, FindIndex gives -1 and that becomes the dropdown's
            // value.
            Example.Handle(scene, "port " + scene[1].GetComponent<Dropdown>().options.FindIndex(option => option.text == Board));
            test(imu, scene);
        }
        finally
        {
            Example.UnloadScene(scene);
        }
    }

    /// <summary>
    /// Reads a private instance field by reflection, the reverse of Example.Serialize; a wrong name
    /// makes GetField return null, so GetValue throws.
    /// </summary>
    private static T Field<T>(object component, string name)
    {
        return (T)component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component);
    }

    // Runs frames until done, within a few seconds.
    private static bool RunUntil(GameObject[] scene, Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Stops after 5000 ms; the final done() counts a result that the last frame reached.
        while (!done() && watch.ElapsedMilliseconds < 5000)
        {
            Example.Frame(scene);
            Thread.Sleep(10);
        }
        return done();
    }

    private static bool Shows(GameObject[] scene, float x, float y, float z, float w)
    {
        Quaternion q = scene[3].transform.rotation;
        // The sum of absolute differences of the four components must stay under 1e-3; the signs
        // are compared as they are, so the same rotation written as its negative quaternion does
        // not match.
        return Math.Abs(q.x - x) + Math.Abs(q.y - y) + Math.Abs(q.z - z) + Math.Abs(q.w - w) < 1e-3;
    }

    [Fact]
    public void PortListShowsTheBoardsLastListedFirst()
    {
        using Imu other = new Imu("/dev/cu.test-other");
        WithBoard((imu, scene) =>
        {
            string[] options = scene[1].GetComponent<Dropdown>().options.Select(option => option.text).ToArray();
            Assert.Contains(Board, options);
            Assert.Contains("/dev/cu.test-other", options);
            // The dropdown must list every /dev/cu.* entry, in the reverse of the order
            // Directory.GetFiles returns.
            Assert.Equal(Directory.GetFiles("/dev/", "cu.*").Reverse(), options);
        });
    }

    [Fact]
    public void ConnectOpensTheChosenPortOrShowsWhyNot()
    {
        WithBoard((imu, scene) =>
        {
            Sensor sensor = scene[4].GetComponent<Sensor>();
            Text error = scene[2].GetComponent<Text>();
            Assert.False(sensor.Initialise(""));
            Assert.Equal("Please enter the port name.", error.text);

            // Creating and disposing a board deletes its link, so this path surely names nothing.
            new Imu("/dev/cu.test-gone").Dispose();
            Assert.False(sensor.Initialise("/dev/cu.test-gone"));
            Assert.Contains("/dev/cu.test-gone", error.text);

            Example.Handle(scene, "connect");
            Assert.Equal("", error.text);
            SerialPort first = Field<SerialPort>(sensor, "_serialPort");
            Thread firstThread = Field<Thread>(sensor, "_thread");
            Assert.True(first.IsOpen);

            // A second connect replaces the first port and its read thread.
            Example.Handle(scene, "connect");
            // The second connect must close the first port and end the first read thread.
            Assert.False(first.IsOpen);
            Assert.False(firstThread.IsAlive);
            Assert.True(Field<SerialPort>(sensor, "_serialPort").IsOpen);
        });
    }

    [Fact]
    public void AngleViewTurnsTheChip()
    {
        WithBoard((imu, scene) =>
        {
            // The board streams its current packet every 5 ms, so angles set before connecting are
            // still read afterwards.
            imu.SendAngles(10, -20.5f, 30);
            Example.Handle(scene, "connect");
            Assert.True(RunUntil(scene, () => Shows(scene, -0.12872f, -0.23874f, 0.14903f, 0.95091f)));
        });
    }

    [Fact]
    public void QuaternionViewShowsTheRotationRelativeToTheFirst()
    {
        WithBoard((imu, scene) =>
        {
            // Index 1 of the Mode dropdown is "Quaternion".
            Example.Handle(scene, "mode 1");
            Example.Handle(scene, "connect");
            imu.SendQuaternion(0.70711f, 0, 0, 0.70711f);
            // Waits until the chip has taken the first packet, a 90° turn about z, before sending
            // the second, a 90° turn about x.
            Assert.True(RunUntil(scene, () => !Field<bool>(scene[3].GetComponent<Chip>(), "_iniRead")));
            imu.SendQuaternion(0.70711f, 0.70711f, 0, 0);
            Assert.True(RunUntil(scene, () => Shows(scene, -0.5f, 0.5f, -0.5f, 0.5f)));
        });
    }

    [Fact]
    public void DestroyingTheSceneEndsTheReadThreadAndClosesThePort()
    {
        WithBoard((imu, scene) =>
        {
            Example.Handle(scene, "connect");
            Sensor sensor = scene[4].GetComponent<Sensor>();
            Example.UnloadScene(scene);
            // Waits up to three seconds for the read thread to end.
            Assert.True(Field<Thread>(sensor, "_thread").Join(3000));
            Assert.False(Field<SerialPort>(sensor, "_serialPort").IsOpen);
        });
    }
}
