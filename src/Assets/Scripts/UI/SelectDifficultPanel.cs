using System;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The first start's difficulty chooser. Each button is named after a difficulty: it stores it
    /// in the settings, closes the panel and calls back.
    /// </summary>
    public class SelectDifficultPanel : MonoBehaviour
    {
        public void StartWork(Action done)
        {
            foreach (var button in GetComponentsInChildren<Button>())
            {
                var difficult = (SaveManager.DifficultLevel)Enum.Parse(typeof(SaveManager.DifficultLevel), button.name);
                button.onClick.AddListener(() =>
                {
                    var settings = SaveManager.CurrentManager.GetSettings();
                    settings.Difficult = difficult;
                    SaveManager.CurrentManager.SaveSettings(settings);
                    Destroy(gameObject);
                    done();
                });
            }
        }
    }
}
