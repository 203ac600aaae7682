// The host's part of a start, as Unity's player does it: set the data paths, load scene 0 with the
// game's root object, run the frame loop until Application.Quit. The game's own code does the rest.
using System;
using System.IO;
using UnityEngine;

Application.dataPath = Path.Combine(AppContext.BaseDirectory, "LanvaTor_Data").Replace('\\', '/');
// The player loads the game's script assembly, so that its components can be found by name.
System.Reflection.Assembly.Load("Scripts");

// Scene 0 is "Main" (the game's root object), scene 1 "Builder".
foreach (var scene in new[] { "Scenes/Main", "Scenes/Builder" })
{
    Host.scenes.Add(() =>
    {
        var root = Resources.Load<GameObject>(scene);
        if (root == null)
        {
            Debug.LogError("[HOST] Missing scene: " + scene);
            Application.Quit();
            return;
        }
        UnityEngine.Object.Instantiate(root).name = root.name;
    });
}

UnityEngine.SceneManagement.SceneManager.LoadScene(0);
Host.Run();
