// The start: does the host's part of the game's first scene (the IntroLoader object with the UpdateManager it
// points at), runs the engine stand-in's frame loop and prints the log, until the game loads a scene that has no
// content here or the time limit passes.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const string FirstScene = "Loader";

    public static void AddScenes()
    {
        Engine.SceneNames.Clear();
        Engine.SceneNames.Add(FirstScene);
        Engine.SceneNames.Add("Intro");
        Engine.SceneNames.Add("Menu");
        Engine.SceneBuilders[FirstScene] = () => BuildFirstScene();
    }

    public static IntroLoader BuildFirstScene()
    {
        UpdateManager updateManager = new GameObject("UpdateManager").AddComponent<UpdateManager>();
        IntroLoader loader = new GameObject("IntroLoader").AddComponent<IntroLoader>();
        loader.updateManager = updateManager;
        return loader;
    }

    public static int Main(string[] args)
    {
        float limit = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
        AddScenes();
        SceneManager.LoadScene(0);
        bool left = Engine.RunUntil(() => !Engine.SceneBuilders.ContainsKey(SceneManager.GetActiveScene().name), limit);
        string scene = SceneManager.GetActiveScene().name;
        Console.WriteLine(left
            ? "Player: the game loaded scene \"" + scene + "\", which has no content here; stopping."
            : "Player: time limit of " + limit + " s passed in scene \"" + scene + "\"; stopping.");
        return left ? 0 : 1;
    }
}
