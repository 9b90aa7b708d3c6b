using System;
using System.IO;
using System.Reflection;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one world per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Game
    {
        /// <summary>A first start: no objects, an empty save folder and no SaveManager yet.</summary>
        public static string Fresh(SystemLanguage language = SystemLanguage.English)
        {
            Engine.Reset();
            Application.systemLanguage = language;
            Application.persistentDataPath = Directory.CreateTempSubdirectory("jelly-test").FullName;
            Restart();
            return Application.persistentDataPath;
        }

        /// <summary>The next SaveManager.CurrentManager is made anew, as on the next start.</summary>
        public static void Restart()
        {
            typeof(SaveManager).GetField("currentManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>A fresh start with the difficulty chosen, then the scene loaded and started.</summary>
        public static void Play(string scene, SaveManager.DifficultLevel? difficult = SaveManager.DifficultLevel.Average)
        {
            Example.Scenes.Start(Fresh());
            var settings = SaveManager.CurrentManager.GetSettings();
            settings.Difficult = difficult;
            SaveManager.CurrentManager.SaveSettings(settings);
            SceneManager.LoadScene(scene);
            Engine.Frame();
        }

        public static GameObject Player { get { return GameObject.FindGameObjectWithTag("Player"); } }
        public static Rigidbody Body { get { return Player.GetComponent<Rigidbody>(); } }

        public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < tolerance, expected + " != " + actual);
        }

        /// <summary>What the action wrote to the console.</summary>
        public static string Console(Action action)
        {
            var before = System.Console.Out;
            var text = new StringWriter();
            System.Console.SetOut(text);
            try { action(); }
            finally { System.Console.SetOut(before); }
            return text.ToString();
        }
    }
}
