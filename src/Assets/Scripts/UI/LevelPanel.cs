/*
 * Labels and colors a level panel from the current level name: the text is the translated game
 * object name followed by the level name, and the background color is picked from six inspector
 * colors by the part of the name before the first hyphen.
 */
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class LevelPanel : MonoBehaviour
    {   
        public Color c1;
        public Color c2;
        public Color c3;
        public Color c4;
        public Color c5;
        public Color c6;
        
        private Image imageComponent;
        private Text textComponent;

        private string currentLevelName;

        void Start()
        {
            textComponent = gameObject.transform.GetChild(0).GetComponent<Text>();
            imageComponent = gameObject.transform.GetComponent<Image>();

            currentLevelName = LevelTransit.Instance.GetCurrentLevelName();
            
            textComponent.text = Translator.GetString(gameObject.name) + " " + currentLevelName;

            imageComponent.color = GetPanelColor();
        }

        public void AnimationEnd()
        {
            gameObject.SetActive(false);
        }

        private Color GetPanelColor()
        {
            Color panelColor = Color.white;

            // Example: level "3-2" gives "3" and color c4; a prefix other than "0" to "5" leaves
            // the color white.
            switch (currentLevelName.Split('-')[0])
            {
                case "0":
                    panelColor = c1;
                    break;
                case "1":
                    panelColor = c2;
                    break;
                case "2":
                    panelColor = c3;
                    break;
                case "3":
                    panelColor = c4;
                    break;
                case "4":
                    panelColor = c5;
                    break;
                case "5":
                    panelColor = c6;
                    break;
            }

            return panelColor;
        }
    }
    }
