// The start: it does the engine's part for the scripts and no more. LoadScene creates the scene's
// objects as the scene file would; Main turns each typed line into a UI event, runs one frame and
// prints one status line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Example
{
    public static GameObject[] LoadScene()
    {
        GameObject mode = new GameObject("Mode");
        Dropdown modes = mode.AddComponent<Dropdown>();
        modes.AddOptions(new List<string> { "Angle", "Quaternion" });
        GameObject portName = new GameObject("PortName");
        portName.AddComponent<Dropdown>();
        portName.AddComponent<PortNameDropDown>();
        GameObject errorMessage = new GameObject("ErrorMessage");
        errorMessage.AddComponent<Text>();
        GameObject chip = new GameObject("chip");
        chip.AddComponent<Chip>().dropdown = modes;
        GameObject sensor = new GameObject("sensor");
        Sensor sensorScript = sensor.AddComponent<Sensor>();
        sensorScript._chip = chip.GetComponent<Chip>();
        sensorScript.dropdown = modes;
        GameObject gameManager = new GameObject("GameManager");
        GameManager manager = gameManager.AddComponent<GameManager>();
        // [SerializeField] fields, set as the engine's serializer does
        Serialize(manager, "_errorMessage", errorMessage.GetComponent<Text>());
        Serialize(manager, "portname", portName.GetComponent<Dropdown>());

        GameObject[] scene = { mode, portName, errorMessage, chip, sensor, gameManager };
        foreach (GameObject gameObject in scene)
            gameObject.SendMessage("Start");
        return scene;
    }

    private static void Serialize(object component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }

    public static void Frame(GameObject[] scene)
    {
        foreach (GameObject gameObject in scene)
            gameObject.SendMessage("Update");
    }

    // A typed line as a UI event: mode N (the Mode dropdown's On Value Changed), port N, refresh,
    // connect (the Connect button); any other line is a frame alone.
    public static void Handle(GameObject[] scene, string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "mode":
                scene[0].GetComponent<Dropdown>().value = int.Parse(words[1]);
                scene[3].GetComponent<Chip>().ChangeMode();
                scene[4].GetComponent<Sensor>().ChangeMode();
                break;
            case "port":
                scene[1].GetComponent<Dropdown>().value = int.Parse(words[1]);
                break;
            case "refresh":
                scene[1].GetComponent<PortNameDropDown>().UpdateList();
                break;
            case "connect":
                scene[5].GetComponent<GameManager>().connect();
                break;
        }
    }

    public static void Main()
    {
        GameObject[] scene = LoadScene();
        Dropdown mode = scene[0].GetComponent<Dropdown>();
        Dropdown portName = scene[1].GetComponent<Dropdown>();
        string line = "";
        while (line != null && line != "quit")
        {
            try
            {
                Handle(scene, line);
            }
            catch (Exception e)
            {
                Debug.Log(e.GetType() + "; " + e.Message);
            }
            Frame(scene);

            Quaternion q = scene[3].transform.rotation;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "ports: {0} | mode: {1} | error: \"{2}\" | rotation: ({3:F3}, {4:F3}, {5:F3}, {6:F3})",
                string.Join(" ", portName.options.Select((option, i) => (i == portName.value ? "*" : "") + option.text)),
                mode.options[mode.value].text, scene[2].GetComponent<Text>().text, q.x, q.y, q.z, q.w));
            line = Console.ReadLine();
        }

        UnloadScene(scene);
    }

    // Destroys every object, as the engine does when it quits: Sensor.OnDisable closes the port.
    public static void UnloadScene(GameObject[] scene)
    {
        foreach (GameObject gameObject in scene)
            UnityEngine.Object.Destroy(gameObject);
    }
}
